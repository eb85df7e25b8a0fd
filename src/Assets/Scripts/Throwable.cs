using System.Collections.Generic;
using UnityEngine;

public class Throwable : MonoBehaviour
{
    public bool loaded = false;

    public int id;
    public bool heavy;
    public List<Sprite> sprites; // 0 normal, 1 highlighted

    private ThrowableData data = new ThrowableData();

    private void Start()
    {
        // A throwable of the scene is destroyed while a saved game loads, since the saved ones are made again
        if (!loaded && GameManager.control.loading)
            Destroy(gameObject);
        else GameManager.control.throwables.Add(this);
    }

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
        data.name = transform.name;
        GameManager.control.saveData.throwables.Add(data);
    }
}
