/*
 * Drives an NPC conversation: a coroutine walks a tree of DialogBranch nodes and shows each line
 * in a speech bubble parented to this object, timing each line by its text length. Where a branch
 * ends with choices, the answers go to the GUI, and Update turns number keys 1–4 into a selected
 * index that the coroutine waits on through the shared pressed flag. A branch without player input
 * hands the conversation to the generator in next. Conversations start from Start, a player
 * trigger or StartDialog, and each one that ends normally saves the game through GameManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class DialogGenerator : MonoBehaviour {
    /// <summary>
    /// Bubble currently on screen; it is replaced with each new line, so StopDialog only fades the
    /// latest one.
    /// </summary>
    private GameObject speechBubble;

    /// <summary>
    /// Index of the line of currentDialog being shown; Dialog starts its loop from here and Save
    /// stores it.
    /// </summary>
    [Header("Temporary Data")]
    public int dialogNum = 0;

    /// <summary>
    /// Handle of the coroutine started by StartDialog, kept so StopDialog can stop that exact run.
    /// </summary>
    public IEnumerator runningDialog;
    [HideInInspector]
    public DialogBranch currentDialog;

    /// <summary>
    /// Root branch used by Start and the trigger, while currentDialog tracks where the conversation
    /// actually is.
    /// </summary>
    public DialogBranch dialog;

    /// <summary>
    /// Zero-based index of the answer chosen with keys 1–4.
    /// </summary>
    public int selected;

    [Header("Other Data")]
    public GameObject speechBubblePrefab;

    public bool talkOnStart;
    public bool useTrigger;
    public bool destroyOnEndDialog;
    /// <summary>
    /// Generator whose conversation starts when a branch without player input finishes.
    /// </summary>
    public DialogGenerator next;

    public UnityEvent action;

    [Header("Saving")]
    public int id;
    /// <summary>
    /// Marks a generator spawned at runtime; its save data goes to a separate list.
    /// </summary>
    public bool instantiated;

    public bool loaded;

    private DialogData data = new DialogData();

    /// <summary>
    /// Bubble spawn point relative to this object, one unit up by default.
    /// </summary>
    public Vector3 offset = new Vector3(0, 1, 0);

    /// <summary>
    /// Set by Update when a valid answer key is hit; Dialog clears it after each line and after
    /// each choice.
    /// </summary>
    private bool pressed;

    private void Start() {
        // While GameManager is loading, a runtime-spawned generator not flagged as loaded is
        // destroyed before registering; any other resets to the root branch, may start talking at
        // once, and joins GameManager's dialog list.
        if (instantiated && GameManager.control.loading && !loaded) {
            Destroy(gameObject);
        }
        else {
            currentDialog = dialog;
            if (talkOnStart) {
                StartDialog(dialog);
            }

            GameManager.control.dialogs.Add(this);
        }
    }

    public void StartDialog(DialogBranch dialogToUse) {
        // Switches to camera 2 and points it at this object before restarting from the first line.
        GameManager.gui.UpdateCamera(2);
        GameManager.gui.cameras[2].Follow = transform;
        dialogNum = 0;
        GameManager.control.talkingToNpc = true;
        currentDialog = dialogToUse;
        runningDialog = Dialog();
        StartCoroutine(runningDialog);
    }

    public void StopDialog(bool resetCamera = true) {
        // Returns to camera 0, or camera 1 while the player is aiming; passing false leaves camera
        // 2 active, as Dialog does when handing off to next.
        if (resetCamera) GameManager.gui.UpdateCamera(!GameManager.control.player.GetComponent<Player2D>().aiming ? 0 : 1);
        if (runningDialog != null) StopCoroutine(runningDialog);
        GameManager.control.talkingToNpc = false;
        if (speechBubble != null) {
            // The bubble fades through its child's animator and is destroyed 5 seconds later.
            speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
            Destroy(speechBubble, 5);
        }
    }

    private void Update() {
        // Keys 1–4 map to indices 0–3 and count only if the branch has that many answers, so with
        // two branches pressing 3 is ignored.
        if (Input.GetKeyDown("1") && currentDialog.branches.Count >= 1) {
            selected = 0;
            pressed = true;
        }
        else if (Input.GetKeyDown("2") && currentDialog.branches.Count >= 2) {
            selected = 1;
            pressed = true;
        }
        else if (Input.GetKeyDown("3") && currentDialog.branches.Count >= 3) {
            selected = 2;
            pressed = true;
        }
        else if (Input.GetKeyDown("4") && currentDialog.branches.Count >= 4) {
            selected = 3;
            pressed = true;
        }

        if (speechBubble != null) {
            // Keeps the bubble's scale equal to this object's world scale.
            speechBubble.transform.localScale = transform.lossyScale;
        }
    }

    /// <summary>
    /// Plays lines from dialogNum onward; each non-final line stays 0.1 s per character plus 1 s,
    /// so a 20-character line shows for 3 s before fading. The outer loop repeats only after a
    /// player choice, to play the chosen branch.
    /// </summary>
    public IEnumerator Dialog() {
        while (true) {
            for (int i = dialogNum; i < currentDialog.dialog.Count; i++) {
                dialogNum = i;
                speechBubble = Instantiate(speechBubblePrefab, transform.position + offset,
                    transform.rotation, transform);
                TextMeshProUGUI text = speechBubble.GetComponent<SpeechBubble>().text;
                text.text = currentDialog.dialog[i];
                if (i != currentDialog.dialog.Count - 1) {
                    yield return new WaitForSeconds(0.1f * currentDialog.dialog[i].Length + 1.0f);

                    speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
                    Destroy(speechBubble, 5);
                }
                else if (currentDialog.branches.Count > 0 || currentDialog.usePlayerInput) {
                    yield return new WaitForSeconds(0.1f * currentDialog.dialog[i].Length);
                }
                else {
                    yield return new WaitForSeconds(0.1f * currentDialog.dialog[i].Length + 1.0f);
                    speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
                    Destroy(speechBubble, 5);
                }

                // Clears key presses made while a line was showing, so only a press after the
                // answers open counts.
                pressed = false;
            }

            if (currentDialog.usePlayerInput) {
                if (currentDialog.branches.Count > 0) {
                    List<string> answers = new List<string>();
                    foreach (DialogBranch b in currentDialog.branches) {
                        answers.Add(b.answer);
                    }

                    GameManager.gui.OpenDialogAnswers(answers);

                    yield return new WaitUntil(() => pressed);

                    if (currentDialog.doAction) action.Invoke();
                    DialogBranch nextBranch = currentDialog.branches[selected];
                    // The chosen branch is removed from its parent's list, so a later visit to
                    // that parent offers one answer fewer; its rep is then added to the player's
                    // reputation.
                    currentDialog.branches.Remove(nextBranch);
                    currentDialog = nextBranch;

                    GameManager.control.playerData.reputation += nextBranch.rep;

                    // Restart at the child's first line; the while loop plays it next.
                    dialogNum = 0;
                    GameManager.gui.CloseDialogAnswers();
                    pressed = false;
                    speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
                    Destroy(speechBubble, 5);
                }
                else {
                    // Player input with no answers ends the conversation after the last line.
                    if (currentDialog.doAction) action.Invoke();
                    speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
                    Destroy(speechBubble, 5);
                    break;
                }
            }
            else {
                // Hands the conversation to next with camera 2 still active, then moves
                // currentDialog to its first branch, if any, for a later start that passes
                // currentDialog.
                StopDialog(false);
                next.StartDialog(next.currentDialog);
                if (currentDialog.doAction) action.Invoke();
                if (currentDialog.branches.Count > 0) {
                    currentDialog = currentDialog.branches[0];
                    dialogNum = 0;
                }

                break;
            }
        }

        // Destroy takes effect at the end of the frame, so the save below still runs.
        if (destroyOnEndDialog) Destroy(gameObject);

        Debug.Log("Started save from end of dialog");
        GameManager.control.Save(false);
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        // Entering a player-tagged collider restarts from the root branch.
        if (useTrigger && collision.tag == "Player") {
            StartDialog(dialog);
        }
    }

    private void OnTriggerExit2D(Collider2D collision) {
        if (useTrigger && collision.tag == "Player") {
            // StopDialog still runs after Destroy because destruction is deferred to the end of
            // the frame.
            if (destroyOnEndDialog) Destroy(gameObject);
            StopDialog();
        }
    }

    public void Save() {
        // Fills one reused DialogData with sibling index, progress, branch, id, position, rotation
        // as quaternion components and name.
        data.index = transform.GetSiblingIndex();

        data.dialogNum = dialogNum;

        data.currentDialog = currentDialog;

        data.id = id;

        data.posX = transform.position.x;
        data.posY = transform.position.y;
        data.posZ = transform.position.z;

        data.rotX = transform.rotation.x;
        data.rotY = transform.rotation.y;
        data.rotZ = transform.rotation.z;
        data.rotW = transform.rotation.w;

        data.name = transform.name;

        // Runtime-spawned generators are listed apart from scene-placed ones.
        if (instantiated) GameManager.control.saveData.instantiatedDialogs.Add(data);
        else GameManager.control.saveData.dialogs.Add(data);
    }
}

/// <summary>
/// One node of the conversation tree: lines shown in order, the answer text its parent offers,
/// child branches, and what happens after it ends.
/// </summary>
[Serializable]
public class DialogBranch {
    [Multiline] public List<string> dialog;

    [Header("Dialog")]
    public bool usePlayerInput = true;

    public string answer = "Answer";

    public List<DialogBranch> branches = new List<DialogBranch>();

    [Header("Post Dialog")]
    public bool doAction;

    /// <summary>
    /// Reputation added when this branch is chosen as an answer.
    /// </summary>
    public int rep;
}
