using UnityEngine;

namespace Menus
{
    public class MainMenuManager : MonoBehaviour
    {
        // GameManager sets "Skip" on it; the buttons call GameManager.control directly
        public Animator mainMenuAnim;
    }
}
