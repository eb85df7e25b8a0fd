/*
 * Registers itself as GameManager.menuManager on Awake, then activates only the menu at the index
 * given.
 */
using UnityEngine;

namespace Menus
{
    public class MenuManager : MonoBehaviour
    {
        public GameObject[] menus;

        private void Awake()
        {
            GameManager.menuManager = this;
        }

        public void ChangeMenu(int index)
        {
            // -1 hides every menu
            for (int i = 0; i < menus.Length; i++)
            {
                // Any index outside 0 to Length-1 hides all menus the same way.
                menus[i].SetActive(i == index);
            }
        }
    }
}
