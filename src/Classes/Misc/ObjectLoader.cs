/*
 * Restores saved scene state onto this object's children when a game is loading and endless mode
 * is off. Start registers the loader with GameManager and starts the LoadScene coroutine. It
 * applies saved doors, object transforms, blast doors and dialog progress in that order, finding
 * each child by the index recorded at save time. It then starts the environment loader's LoadScene
 * once the frame ends.
 */
using System.Collections;
using UnityEngine;

public class ObjectLoader : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        GameManager.control.objectLoader = this;

        Debug.Log(GameManager.control.loading + " on " + gameObject.name);
        if (GameManager.control.loading && !GameManager.control.endlessMode) StartCoroutine(LoadScene());
    }

    public IEnumerator LoadScene()
    {
        for (var i = 0; i < GameManager.control.saveData.doors.Count; i++)
        {
            var data = GameManager.control.saveData.doors[i];
            // The saved index is a sibling index, so the children under this object must be in the
            // same order as when the save was written.
            var door = transform.GetChild(data.index).gameObject.GetComponent<Door>();
            door.open = data.open;

            // Opening is replayed by hand: the dark overlay is hidden, colliders are turned off,
            // and the sprite moves to the Background layer and switches to its third sprite. Then
            // the onOpen listeners run.
            if (door.open)
            {
                door.GetComponent<Door>().dark.SetActive(false);

                foreach (Collider2D col in door.GetComponents<Collider2D>()) col.enabled = false;

                door.GetComponent<SpriteRenderer>().sortingLayerName = "Background";
                door.GetComponent<SpriteRenderer>().sprite = door.sprites[2];

                door.onOpen.Invoke();
            }

            door.locked = data.locked;
            door.disabled = data.disabled;
            door.special = data.special;
            door.requireDeadBoss = data.requireDeadBoss;
        }

        Debug.Log("Loaded Doors");

        for (var i = 0; i < GameManager.control.saveData.objects.Count; i++)
        {
            var data = GameManager.control.saveData.objects[i];
            var obj = transform.GetChild(data.index).gameObject;
            obj.transform.position = new Vector3(data.posX, data.posY, data.posZ);
            obj.transform.rotation = new Quaternion(data.rotX, data.rotY, data.rotZ, data.rotW);
        }

        Debug.Log("Loaded Other Objects");

        for (var i = 0; i < GameManager.control.saveData.blastDoors.Count; i++)
        {
            var data = GameManager.control.saveData.blastDoors[i];
            var door = transform.GetChild(data.index).gameObject.GetComponent<BlastDoor>();
            door.open = data.open;
            if (door.open)
            {
                Vector2 size = door.GetComponent<SpriteRenderer>().size;
                // This code only runs when the door is open, so it picks the extended length.
                size.y = !door.open ? door.retractedLength : door.extendedLength;

                door.GetComponent<SpriteRenderer>().size = size;

                // Toggles the linked component's enabled state rather than setting it to a fixed
                // value.
                if (door.disable != null) door.disable.enabled = !door.disable.enabled;
            }
        }

        Debug.Log("Loaded Blast Doors");

        for (var i = 0; i < GameManager.control.saveData.dialogs.Count; i++)
        {
            var data = GameManager.control.saveData.dialogs[i];
            var script = transform.GetChild(data.index).gameObject.GetComponent<DialogGenerator>();
            script.currentDialog = data.currentDialog;
            script.dialogNum = data.dialogNum;
        }

        Debug.Log("Loaded Dialog");

        // Holds off starting the environment loader's coroutine until the end of this frame.
        yield return new WaitForEndOfFrame();
        StartCoroutine(GameManager.control.environmentLoader.LoadScene());
    }
}
