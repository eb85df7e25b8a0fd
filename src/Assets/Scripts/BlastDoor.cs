/*
 * Sets the door's sprite height on each Toggle, using extendedLength when open and retractedLength
 * when closed, and flips the optional disable Behaviour. Start registers the door in
 * GameManager.control.blastDoors, and Save appends its sibling index, open flag and name to the
 * save data.
 */
using UnityEngine;

public class BlastDoor : MonoBehaviour
{
    public bool open = false;
    public float retractedLength;
    public float extendedLength;
    public Behaviour disable;

    private BlastDoorData data = new BlastDoorData();

    private void Start()
    {
        GameManager.control.blastDoors.Add(this);
    }

    // For a lever's UnityEvent: flips the door and applies it as ObjectLoader.LoadScene does
    public void Toggle()
    {
        open = !open;

        SpriteRenderer sprite = GetComponent<SpriteRenderer>();
        Vector2 size = sprite.size;
        size.y = !open ? retractedLength : extendedLength;
        sprite.size = size;

        if (disable != null) disable.enabled = !disable.enabled;
    }

    public void Save()
    {
        data.index = transform.GetSiblingIndex();
        data.open = open;
        data.name = transform.name;
        GameManager.control.saveData.blastDoors.Add(data);
    }
}
