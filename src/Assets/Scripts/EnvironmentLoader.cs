/*
 * LoadScene rebuilds a saved level by walking each list of GameManager.control.saveData in turn.
 * For each record it instantiates the prefab indexed by the record's id, places it under this
 * transform with its saved position, rotation and name, and copies the saved fields onto the new
 * component. Marking each copy loaded keeps its Start from destroying it while
 * GameManager.control.loading is true, and that flag is cleared only at the end, one frame after
 * the dialogs are made. Start registers this loader with GameManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentLoader : MonoBehaviour
{
    private void Start()
    {
        GameManager.control.environmentLoader = this;
    }

    // Started by ObjectLoader.LoadScene: makes again, under this transform, everything saved from a prefab
    public IEnumerator LoadScene()
    {
        SaveData save = GameManager.control.saveData;

        // Each record's id must index the matching prefab array; an out-of-range id throws, and
        // the rest of the coroutine does not run.
        foreach (ItemData data in save.items)
        {
            GameObject obj = Make(GameManager.control.itemPrefabs[data.id], data.posX, data.posY, data.posZ,
                data.rotX, data.rotY, data.rotZ, data.rotW, data.name);
            Item item = obj.GetComponent<Item>();
            item.loaded = true;
            item.itemName = data.itemName;
            item.disabled = data.disabled;
            item.destroyOnPickup = data.destroyOnPickup;
        }

        Debug.Log("Loaded Items");

        foreach (EnemyData data in save.enemies)
        {
            GameObject obj = Make(GameManager.control.enemyPrefabs[data.id], data.posX, data.posY, data.posZ,
                data.rotX, data.rotY, data.rotZ, data.rotW, data.name);
            Enemy enemy = obj.GetComponent<Enemy>();
            // This is set right after Instantiate and before the new enemy's Start runs, so
            // Enemy.Start neither destroys this copy nor scales its saved health by the difficulty
            // again.
            enemy.loaded = true;
            enemy.health = data.health;
            enemy.dead = data.dead;
            Vector3 localScale = obj.transform.localScale;
            // dirX is the saved localScale.x, so its sign restores the facing.
            localScale.x = data.dirX;
            obj.transform.localScale = localScale;
        }

        Debug.Log("Loaded Enemies");

        foreach (BossData data in save.bosses)
        {
            GameObject obj = Make(GameManager.control.bossPrefabs[data.id], data.posX, data.posY, data.posZ,
                data.rotX, data.rotY, data.rotZ, data.rotW, data.name);
            Boss boss = obj.GetComponent<Boss>();
            boss.loaded = true;
            boss.health = data.health;
            Vector3 localScale = obj.transform.localScale;
            localScale.x = data.dirX;
            obj.transform.localScale = localScale;
        }

        Debug.Log("Loaded Bosses");

        foreach (DestroyableData data in save.destroyables)
        {
            GameObject obj = Make(GameManager.control.destroyablePrefabs[data.id], data.posX, data.posY, data.posZ,
                data.rotX, data.rotY, data.rotZ, data.rotW, data.name);
            Destroyable destroyable = obj.GetComponent<Destroyable>();
            destroyable.loaded = true;
            destroyable.health = data.health;
            // The health bar takes health scaled by 0.01; for example, 75 health gives 0.75.
            destroyable.GetComponent<HealthBar>().healthDisplay = data.health * 0.01f;
        }

        Debug.Log("Loaded Destroyables");

        foreach (ThrowableData data in save.throwables)
        {
            GameObject obj = Make(GameManager.control.throwablePrefabs[data.id], data.posX, data.posY, data.posZ,
                data.rotX, data.rotY, data.rotZ, data.rotW, data.name);
            obj.GetComponent<Throwable>().loaded = true;
        }

        Debug.Log("Loaded Throwables");

        foreach (ObjectData data in save.instantiatedObjects)
        {
            GameObject obj = Make(GameManager.control.objectPrefabs[data.id], data.posX, data.posY, data.posZ,
                data.rotX, data.rotY, data.rotZ, data.rotW, data.name);
            ObjectPos objectPos = obj.GetComponent<ObjectPos>();
            objectPos.loaded = true;
            objectPos.instantiated = true;
        }

        Debug.Log("Loaded Instantiated Objects");

        // This list is kept in the same order as save.instantiatedDialogs, so index i below pairs
        // each object with its record.
        List<DialogGenerator> dialogs = new List<DialogGenerator>();
        foreach (DialogData data in save.instantiatedDialogs)
        {
            GameObject obj = Make(GameManager.control.dialogPrefabs[data.id], data.posX, data.posY, data.posZ,
                data.rotX, data.rotY, data.rotZ, data.rotW, data.name);
            DialogGenerator dialog = obj.GetComponent<DialogGenerator>();
            dialog.loaded = true;
            dialog.instantiated = true;
            dialogs.Add(dialog);
        }

        // DialogGenerator.Start sets currentDialog = dialog, so the saved state goes on after it has run
        yield return null;

        for (int i = 0; i < dialogs.Count; i++)
        {
            // A dialog destroyed during the skipped frame compares equal to null under Unity's
            // object equality, so it is passed over.
            if (dialogs[i] == null) continue;
            dialogs[i].currentDialog = save.instantiatedDialogs[i].currentDialog;
            dialogs[i].dialogNum = save.instantiatedDialogs[i].dialogNum;
        }

        Debug.Log("Loaded Instantiated Dialogs");

        // The flag is cleared last, so any object that starts while this coroutine runs is still
        // treated as part of a load.
        GameManager.control.loading = false;
    }

    /// <summary>
    /// Every loop shares this helper, which makes each object a child of this loader and restores
    /// the saved name in place of Instantiate's "(Clone)" suffix.
    /// </summary>
    private GameObject Make(GameObject prefab, float posX, float posY, float posZ,
        float rotX, float rotY, float rotZ, float rotW, string objectName)
    {
        GameObject obj = Instantiate(prefab, new Vector3(posX, posY, posZ), new Quaternion(rotX, rotY, rotZ, rotW), transform);
        obj.name = objectName;
        return obj;
    }
}
