/*
 * Handles pausing for the scene and registers itself with GameManager when it wakes. Each frame, a
 * press of Cancel switches between Pause and UnPause. Pausing shows the menu panel, unlocks and
 * shows the cursor and sets timeScale to zero. Unpausing restores timeScale and hides the panel.
 * Save and Reload hand off to GameManager.control and then unpause. MainMenu and GoToScene start
 * GameManager's scene coroutine.
 */
using UnityEngine;

namespace Menus
{
    public class PauseMenuManager : MonoBehaviour
    {
        public GameObject PauseMenu;

        public bool IsPaused = false;

        private void Awake()
        {
            // Puts this instance in the static GameManager.pauseMenu slot, so other code can reach
            // it once Awake has run.
            GameManager.pauseMenu = this;
        }

        public void Pause()
        {
            Time.timeScale = 1f;

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            PauseMenu.SetActive(true);
            // Needs a MenuManager on the same GameObject; 0 selects the first menu, and UnPause
            // passes -1.
            GetComponent<MenuManager>().ChangeMenu(0);

            Debug.Log("Player has paused the game");
            IsPaused = true;
            // Update still runs while timeScale is zero, so Cancel can still be read to unpause.
            Time.timeScale = 0f;
        }

        public void UnPause()
        {
            Time.timeScale = 1f;
            
            Cursor.lockState = CursorLockMode.None;

            Time.timeScale = 1f;

            IsPaused = false;
            PauseMenu.SetActive(false);
            GetComponent<MenuManager>().ChangeMenu(-1);
            Debug.Log("Player has unpaused the game");
        }

        public void MainMenu()
        {
            Time.timeScale = 1f;
            
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            
            GameManager.control.StartCoroutine(GameManager.control.GoToScene("MainMenu", 0));
            
        }

        private void Update()
        {
            // The else-if makes one Cancel press take at most one branch per frame, so a press
            // cannot pause and unpause at once.
            if (!IsPaused && Input.GetButtonDown("Cancel"))
            {
                Pause();
            }
            else if (IsPaused && Input.GetButtonDown("Cancel"))
            {
                UnPause();
            }
        }

        public void Save(bool json)
        {
            Debug.Log("Started save from Pause Menu.");
            GameManager.control.Save(json);
            UnPause();
        }

        public void Reload()
        {
            GameManager.control.ReloadLevel();
            UnPause();
        }

        public void GoToScene(string scene)
        {
            GameManager.control.StartCoroutine(GameManager.control.GoToScene(scene, 0));
        }
    }
}
