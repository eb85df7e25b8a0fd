/*
 * Registers this object with GameManager on Start. When Save is called, it writes the object's
 * sibling index, world position, rotation and name into the save data.
 */
using UnityEngine;

public class ObjectPos : MonoBehaviour
{
    private readonly ObjectData data = new ObjectData();
    public bool loaded = false;
    public bool instantiated = false;
    public int id;

    // Start is called before the first frame update
    private void Start()
    {
        // During a load, an instantiated copy that is not flagged as loaded is destroyed instead
        // of registered.
        if (!loaded && GameManager.control.loading && instantiated)
            Destroy(gameObject);
        else GameManager.control.objects.Add(this);
    }

    public void Save()
    {
        data.id = id;
        data.index = transform.GetSiblingIndex();
        data.posX = transform.position.x;
        data.posY = transform.position.y;
        data.posZ = transform.position.z;

        data.rotX = transform.rotation.x;
        data.rotY = transform.rotation.y;
        data.rotZ = transform.rotation.z;
        data.rotW = transform.rotation.w;

        data.instantiated = instantiated;
        data.name = transform.name;

        // Instantiated objects go to their own list; ObjectLoader restores the objects list by
        // child index.
        if (instantiated)
            GameManager.control.saveData.instantiatedObjects.Add(data);
        else
            GameManager.control.saveData.objects.Add(data);
    }
}
