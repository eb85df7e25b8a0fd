using System.Collections.Generic;
using UnityEngine;

public class Item : MonoBehaviour
{
    public bool loaded = false;

    public int id;
    public List<Sprite> sprites;
    [Multiline] public string itemName;
    public int sound;
    public bool disabled = false;
    public bool destroyOnPickup = true;

    private ItemData data = new ItemData();

    /// <summary>
    /// While a save is loading, any item not marked loaded destroys itself. Otherwise the item
    /// registers for saving and needs at least one sprite.
    /// </summary>
    private void Start()
    {
        // The Item instantiate from an enemy should be destroyed if the game is loading since those are saved as well
        // Otherwise, add dynamically instantiated item to the list if necessary.
        if (!loaded && GameManager.control != null && GameManager.control.loading)
        {
            Debug.Log((loaded + " " + GameManager.control) != (" " + GameManager.control.loading));
            Destroy(gameObject);
        }
        else
        {
            GameManager.control.items.Add(this);
            GetComponent<SpriteRenderer>().sprite = sprites[0];
        }
    }

    /// <summary>
    /// Rotation is stored as quaternion components. The object name is kept so the item can be
    /// matched on load.
    /// </summary>
    public void Save()
    {
        data.posX = transform.position.x;
        data.posY = transform.position.y;
        data.posZ = transform.position.z;
        data.rotX = transform.rotation.x;
        data.rotY = transform.rotation.y;
        data.rotZ = transform.rotation.z;
        data.rotW = transform.rotation.w;
        data.id = id;
        data.itemName = itemName;
        data.disabled = disabled;
        data.destroyOnPickup = destroyOnPickup;
        data.name = transform.name;
        GameManager.control.saveData.items.Add(data);
    }
}
