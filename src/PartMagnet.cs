/*
 * Lets the player fit three maintenance stands to the bike and take them off again. When a
 * collider entering is passed to RelayOnTriggerEnter, the held item is matched to its target
 * collider and gPart, and InTrigger shows the assemble prompt until a left click calls Attach.
 * Attach parents the item to the target, marks it fitted and starts an On coroutine that swings it
 * into place. Raycast, on a both-button click over a fitted stand, starts the matching Off
 * coroutine, which swings the stand back and ends with Detach. Static fields carry the held item,
 * its target and the clicked stand between these steps, and each stand's running flag keeps its
 * swings from overlapping.
 */
using System;
using System.Collections;
using UnityEngine;
using HutongGames.PlayMaker.Actions;
using System.Collections.Generic;
using MSCLoader;
using HutongGames.PlayMaker;

namespace maintenance_stand
{
    public class PartMagnet : MonoBehaviour
    {
        /// <summary>
        /// Item the player is holding, taken as the first child of grabbed_Item on each trigger
        /// enter; Attach moves this object.
        /// </summary>
        public static GameObject selectItem;

        /// <summary>
        /// Target collider the held stand must touch. It is null when the middle stand is held
        /// while lower_cowl is active, and after the held item leaves the target.
        /// </summary>
        public static SphereCollider selectCollider;

        /// <summary>
        /// Keeps the InTrigger loop alive; Attach, RelayOnTriggerExit and a layer change of the
        /// held item clear it.
        /// </summary>
        private bool inTrigger;

        /// <summary>
        /// Index of the "Wheel" layer, cached in Start; the held item must be on this layer for the
        /// prompt to appear and to stay.
        /// </summary>
        private int wheelLayer;

        /// <summary>
        /// Set while a hit in Raycast lies on a fitted stand, and cleared, together with the
        /// disassemble prompt, on a hit that matches none.
        /// </summary>
        public bool mouseOver;

        private FsmBool guiUse;

        private FsmBool guiAssemble;

        private FsmBool guiDisassemble;

        private FsmString pickedPart;

        private FsmString guiInteraction;

        /// <summary>
        /// Running InTrigger loop, kept so a new trigger enter can stop the old loop before
        /// starting another, and so RelayOnTriggerExit can stop it.
        /// </summary>
        private Coroutine triggerRoutine;

        public float breakForce = float.PositiveInfinity;

        public static FixedJoint partJoint;

        /// <summary>
        /// Stand last clicked for removal in Raycast. Detach acts on this object, so it must be set
        /// before an Off coroutine reaches its end.
        /// </summary>
        public static GameObject raycastHitItem;

        /// <summary>
        /// Running flags: Attach and Raycast set each one just after StartCoroutine, and the
        /// coroutine clears it at its end. StartCoroutine runs the coroutine up to its first yield
        /// at once, so the coroutine's own guard still sees false on that call, while a second
        /// start made while the flag is true exits at once.
        /// </summary>
        private bool isStand_R_Runing;

        private bool isStand_F_Runing;

        private bool isStand_F3_Runing;

        /// <summary>
        /// Copies of the three gParts' Fitted flags, refreshed by partCheck.
        /// </summary>
        public bool stand_R2_Fitted;

        public bool stand_F2_Fitted;

        public bool stand_F3_Fitted;

        /// <summary>
        /// Item pivot under the player's camera; a held item sits there as its child.
        /// </summary>
        private GameObject grabbed_Item;

        /// <summary>
        /// gPart of the held stand; its Fitted flag decides whether the prompt may appear.
        /// </summary>
        public static gPart selectItem_g;

        /// <summary>
        /// Caches the Wheel layer index, the PlayMaker global prompt flags, the PickedPart string
        /// and the held-item pivot. The other methods read these, so they need Start to have run
        /// first.
        /// </summary>
        private void Start()
        {
            wheelLayer = LayerMask.NameToLayer("Wheel");
            guiUse = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIuse");
            guiAssemble = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIassemble");
            guiDisassemble = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIdisassemble");
            guiInteraction = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIinteraction");
            pickedPart = PlayMakerGlobals.Instance.Variables.FindFsmString("PickedPart");
            // GameObject.Find returns null when no active object is named PLAYER, and this line
            // then throws.
            grabbed_Item = GameObject.Find("PLAYER").transform.Find("Pivot/AnimPivot/Camera/FPSCamera/1Hand_Assemble/ItemPivot").gameObject;
        }

        /// <summary>
        /// True when the object has at least one child; used to tell whether the player holds an
        /// item.
        /// </summary>
        public static bool HasChild(GameObject gameObject)
        {
            return (0 < gameObject.transform.childCount);
        }

        /// <summary>
        /// Decides whether the held item may be fitted at the collider that entered. Example:
        /// holding the rear stand sets selectCollider to stand_R2_target_c. The prompt loop then
        /// starts only if other is that collider, the rear gPart is not fitted and the item is on
        /// the Wheel layer.
        /// </summary>
        public void RelayOnTriggerEnter(Collider other)
        {
            if (HasChild(grabbed_Item))
            {
                selectItem = grabbed_Item.transform.GetChild(0).gameObject;
                if (selectItem.name == "maintenance stand Rear(itemx)")
                {
                    selectCollider = maintenance_stand.stand_R2_target_c;
                    selectItem_g = maintenance_stand.stand_R2_g;
                }
                else if (selectItem.name == "maintenance stand Front(itemx)")
                {
                    selectCollider = maintenance_stand.stand_F2_target_c;
                    selectItem_g = maintenance_stand.stand_F2_g;
                }
                else if (selectItem.name == "maintenance stand Middle(itemx)" && (!maintenance_stand.lower_cowl.activeSelf))
                {
                    selectCollider = maintenance_stand.stand_F3_target_c;
                    selectItem_g = maintenance_stand.stand_F3_g;
                }
                else if (selectItem.name == "maintenance stand Middle(itemx)" && (maintenance_stand.lower_cowl.activeSelf))
                {
                    // With lower_cowl active the middle stand gets no target, so the equality test
                    // below fails for any real collider.
                    selectCollider = null;
                }
                // If a held item matches none of the names, selectItem_g keeps its last value, or
                // stays null if nothing has been selected yet, and then no prompt is shown.
                if (selectItem_g != null && (!selectItem_g.Fitted) && other == selectCollider && selectItem.layer == wheelLayer)
                {
                    // Stopping the old loop first leaves at most one prompt loop running in this
                    // component.
                    if (triggerRoutine != null)
                    {
                        StopCoroutine(triggerRoutine);
                    }
                    triggerRoutine = StartCoroutine(InTrigger(other));
                }
            }
        }

        /// <summary>
        /// Shows the assemble prompt each frame while the held item stays on the Wheel layer. A
        /// left click hides the prompt and calls Attach. Unity's object-to-bool conversion passes
        /// whether the collider still exists as the play-sound flag. The coroutine ends after a
        /// click or after a layer change.
        /// </summary>
        private IEnumerator InTrigger(Collider other)
        {
            inTrigger = true;
            while (inTrigger)
            {
                inTrigger = true;
                while (inTrigger)
                {
                    guiAssemble.Value = true;
                    if (Input.GetMouseButtonDown(0))
                    {
                        guiAssemble.Value = false;
                        Attach((bool)other);
                        break;
                    }
                    // Leaving the Wheel layer ends the loop with the prompt hidden and nothing
                    // attached.
                    if (selectItem.layer != wheelLayer)
                    {
                        guiAssemble.Value = false;
                        inTrigger = false;
                    }
                    // Waits one frame, so the click and layer checks run once per frame.
                    yield return null;
                }
                yield break;
            }
        }

        /// <summary>
        /// Swings the rear stand from 52 degrees down to 0 at 200 degrees per second, which takes
        /// about 0.26 s. If the bike's roll is between -5 and 25 degrees (read from 0 to 360, so -5
        /// is 355), it is zeroed first so the bike stands level.
        /// </summary>
        private IEnumerator stand_R_rotateOn()
        {
            // Exits at once if a rear swing is already running; see the running flags.
            if (isStand_R_Runing)
            {
                yield break;
            }
            float rotate = 52f;
            float x = maintenance_stand.JONNEZ.transform.localEulerAngles.x;
            float y = maintenance_stand.JONNEZ.transform.localEulerAngles.y;
            float roll = maintenance_stand.JONNEZ.transform.localEulerAngles.z;
            if ((355f < roll) || (roll < 25f))
            {
                maintenance_stand.JONNEZ.transform.localEulerAngles = new Vector3(x, y, 0f);
            }
            // The do-while runs at least one frame and stops with rotate at 0 or just below it. At
            // 60 frames a second each step is about 3.3 degrees, so the last value can be near -3;
            // the lines after the loop overwrite it.
            do
            {
                yield return new WaitForEndOfFrame();
                rotate -= Time.deltaTime * 200f;
                maintenance_stand.stand_R2.transform.localEulerAngles = new Vector3(0f, rotate, 0f);
                maintenance_stand.stand_R_coll.transform.localEulerAngles = new Vector3(90f, rotate, 0f);
            }
            while (rotate > 0f);
            // The final pose depends on the front stand. Alone, the rear rests at 0. With the
            // front fitted, front goes to -2 and rear to 5, the same pair stand_F_rotateOn sets,
            // so the pose is the same whichever stand was fitted last.
            if (!maintenance_stand.stand_F2_g.Fitted)
            {
                maintenance_stand.stand_R2.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                maintenance_stand.stand_R_coll.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
            }
            else
            {
                maintenance_stand.stand_F2.transform.localEulerAngles = new Vector3(0f, -2f, 0f);
                maintenance_stand.stand_F_coll.transform.localEulerAngles = new Vector3(0f, -2f, 0f);
                maintenance_stand.stand_R2.transform.localEulerAngles = new Vector3(0f, 5f, 0f);
                maintenance_stand.stand_R_coll.transform.localEulerAngles = new Vector3(90f, 5f, 0f);
            }
            isStand_R_Runing = false;
        }

        /// <summary>
        /// Swings the front stand from -46 up to 0 degrees at 200 degrees per second, about 0.23 s,
        /// after the same roll check as the rear swing. It then fixes the collider position and
        /// picks the final pose: 4 degrees alone, or -2 front and 5 rear with both fitted. Last,
        /// stand_F2_c gets the mesh from stand_F2_c1; stand_F_rotateOff later puts back the mesh
        /// from stand_F2_c2.
        /// </summary>
        private IEnumerator stand_F_rotateOn()
        {
            if (isStand_F_Runing)
            {
                yield break;
            }
            float rotate = -46f;
            float x = maintenance_stand.JONNEZ.transform.localEulerAngles.x;
            float y = maintenance_stand.JONNEZ.transform.localEulerAngles.y;
            float roll = maintenance_stand.JONNEZ.transform.localEulerAngles.z;
            if ((355f < roll) || (roll < 25f))
            {
                maintenance_stand.JONNEZ.transform.localEulerAngles = new Vector3(x, y, 0f);
            }
            do
            {
                yield return new WaitForEndOfFrame();
                rotate += Time.deltaTime * 200f;
                maintenance_stand.stand_F2.transform.localEulerAngles = new Vector3(0f, rotate, 0f);
                maintenance_stand.stand_F_coll.transform.localEulerAngles = new Vector3(0f, rotate, 0f);
            }
            while (rotate < 0f);
            maintenance_stand.stand_F_coll.transform.localPosition = new Vector3(0.09076636f, 0f, -0.3415871f);
            if (!maintenance_stand.stand_R2_g.Fitted)
            {
                maintenance_stand.stand_F2.transform.localEulerAngles = new Vector3(0f, 4f, 0f);
                maintenance_stand.stand_F_coll.transform.localEulerAngles = new Vector3(0f, 4f, 0f);
            }
            else
            {
                maintenance_stand.stand_F2.transform.localEulerAngles = new Vector3(0f, -2f, 0f);
                maintenance_stand.stand_F_coll.transform.localEulerAngles = new Vector3(0f, -2f, 0f);
                maintenance_stand.stand_R2.transform.localEulerAngles = new Vector3(0f, 5f, 0f);
                maintenance_stand.stand_R_coll.transform.localEulerAngles = new Vector3(90f, 5f, 0f);
            }
            maintenance_stand.stand_F2_c.sharedMesh = maintenance_stand.stand_F2_c1.GetComponent<MeshFilter>().mesh;
            isStand_F_Runing = false;
        }

        /// <summary>
        /// Turns only the middle stand's collider from 40 down to 0 degrees at 200 degrees per
        /// second, about 0.2 s, then snaps it to 0 to remove the last frame's overshoot.
        /// </summary>
        private IEnumerator stand_F3_On()
        {
            if (isStand_F3_Runing)
            {
                yield break;
            }
            float rotate = 40f;
            float x = maintenance_stand.JONNEZ.transform.localEulerAngles.x;
            float y = maintenance_stand.JONNEZ.transform.localEulerAngles.y;
            float roll = maintenance_stand.JONNEZ.transform.localEulerAngles.z;
            if ((355f < roll) || (roll < 25f))
            {
                maintenance_stand.JONNEZ.transform.localEulerAngles = new Vector3(x, y, 0f);
                // Within the roll band the bike is also raised 0.05 units along its own up axis,
                // since Translate defaults to local space.
                maintenance_stand.JONNEZ.transform.Translate(0f, 0.05f, 0f);
            }
            do
            {
                yield return new WaitForEndOfFrame();
                rotate -= Time.deltaTime * 200f;
                maintenance_stand.stand_F3_coll.transform.localEulerAngles = new Vector3(0f, rotate, 0f);
            }
            while (rotate > 0f);
            maintenance_stand.stand_F3_coll.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            isStand_F3_Runing = false;
        }

        /// <summary>
        /// Reverses the rear swing at twice the speed, 0 to 52 degrees at 400 per second, about
        /// 0.13 s. Because the collider's x stays at 90, it is turned about z with the sign
        /// flipped.
        /// </summary>
        private IEnumerator stand_R_rotateOff()
        {
            if (isStand_R_Runing)
            {
                yield break;
            }
            float rotate = 0f;
            do
            {
                yield return new WaitForEndOfFrame();
                rotate += Time.deltaTime * 400f;
                maintenance_stand.stand_R2.transform.localEulerAngles = new Vector3(0f, rotate, 0f);
                maintenance_stand.stand_R_coll.transform.localEulerAngles = new Vector3(90f, 0f, -rotate);
            }
            while (rotate < 52f);
            // stand_R1 goes back under stand_R2 so the two move together, and stand_R2 is shifted
            // 0.05 in its own axes before Detach hands it back to physics.
            maintenance_stand.stand_R1.transform.SetParent(maintenance_stand.stand_R2.transform);
            maintenance_stand.stand_R1.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            maintenance_stand.stand_R2.transform.Translate(-0.05f, 0f, 0.05f);
            maintenance_stand.stand_R_coll.SetActive(false);
            // With the rear stand gone, a fitted front stand returns to its single-stand angle of
            // 4 degrees.
            if (maintenance_stand.stand_F2_g.Fitted)
            {
                maintenance_stand.stand_F2.transform.localEulerAngles = new Vector3(0f, 4f, 0f);
                maintenance_stand.stand_F_coll.transform.localEulerAngles = new Vector3(0f, 4f, 0f);
            }
            // Detach acts on raycastHitItem, which Raycast set to the clicked rear stand.
            Detach();
            isStand_R_Runing = false;
        }

        /// <summary>
        /// Swings the front stand from 0 to -46 degrees at 400 per second, about 0.12 s. It then
        /// returns stand_F1 under stand_F2 at a fixed local offset and a 110 degree yaw, shifts
        /// stand_F2 in its own axes and hides its collider.
        /// </summary>
        private IEnumerator stand_F_rotateOff()
        {
            if (isStand_F_Runing)
            {
                yield break;
            }
            float rotate = 0f;
            do
            {
                yield return new WaitForEndOfFrame();
                rotate += Time.deltaTime * 400f;
                maintenance_stand.stand_F2.transform.localEulerAngles = new Vector3(0f, -rotate, 0f);
                maintenance_stand.stand_F_coll.transform.localEulerAngles = new Vector3(0f, -rotate, 0f);
            }
            while (rotate < 46f);
            maintenance_stand.stand_F1.transform.SetParent(maintenance_stand.stand_F2.transform);
            maintenance_stand.stand_F1.transform.localPosition = new Vector3(0.3520309f, 0f, -0.03153731f);
            maintenance_stand.stand_F1.transform.localEulerAngles = new Vector3(0f, 110f, 0f);
            maintenance_stand.stand_F2.transform.Translate(0.05f, 0f, 0.05f);
            maintenance_stand.stand_F_coll.SetActive(false);
            // A fitted rear stand goes back to 0, its pose when fitted alone.
            if (maintenance_stand.stand_R2_g.Fitted)
            {
                maintenance_stand.stand_R2.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                maintenance_stand.stand_R_coll.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
            }
            // Puts back the unfitted mesh on stand_F2_c before the stand is released.
            maintenance_stand.stand_F2_c.sharedMesh = maintenance_stand.stand_F2_c2.GetComponent<MeshFilter>().mesh;
            Detach();
            isStand_F_Runing = false;
        }

        /// <summary>
        /// Turns the middle collider from 0 to 40 degrees at 600 per second, about 0.07 s, and
        /// snaps it to exactly 40. It then moves stand_F3 by (0.05, 0.15, 0.025) in its own axes,
        /// hides the collider and releases the stand with Detach.
        /// </summary>
        private IEnumerator stand_F3_Off()
        {
            if (isStand_F3_Runing)
            {
                yield break;
            }
            float rotate = 0f;
            do
            {
                yield return new WaitForEndOfFrame();
                rotate += Time.deltaTime * 600f;
                maintenance_stand.stand_F3_coll.transform.localEulerAngles = new Vector3(0f, rotate, 0f);
            }
            while (rotate < 40f);
            maintenance_stand.stand_F3.transform.Translate(0.05f, 0.15f, 0.025f);
            maintenance_stand.stand_F3_coll.transform.localEulerAngles = new Vector3(0f, 40f, 0f);
            maintenance_stand.stand_F3_coll.SetActive(false);
            Detach();
            isStand_F3_Runing = false;
        }

        /// <summary>
        /// Acts only when the leaving collider is the current target. The prompt loop is stopped
        /// and hidden, and the target is cleared, so a later Attach needs a new trigger enter to
        /// set selectCollider again.
        /// </summary>
        public void RelayOnTriggerExit(Collider other)
        {
            if (other == selectCollider)
            {
                inTrigger = false;
                if (triggerRoutine != null)
                {
                    StopCoroutine(triggerRoutine);
                }
                guiAssemble.Value = false;
                selectCollider = null;
            }
        }

        /// <summary>
        /// Fits selectItem onto selectCollider with zero local position and rotation, a kinematic
        /// body, a trigger collider and no tag; Detach reverses these. It then runs the setup for
        /// whichever stand was held: it sets that stand's Fitted flag, shows its collider, starts
        /// its On coroutine and sets its running flag last.
        /// </summary>
        public void Attach(bool playSound = true)
        {
            // Clearing inTrigger also stops the prompt loop when Attach is called from outside it.
            inTrigger = false;
            selectItem.transform.parent = selectCollider.transform;
            selectItem.transform.localPosition = Vector3.zero;
            selectItem.transform.localEulerAngles = Vector3.zero;
            selectItem.tag = "Untagged";
            selectItem.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
            selectItem.GetComponent<Rigidbody>().isKinematic = true;
            selectItem.GetComponent<Collider>().isTrigger = true;
            if (playSound)
            {
                MasterAudio.PlaySound3DAndForget("CarBuilding", selectItem.transform, variationName: "assemble");
            }
            // The three checks compare selectItem with each stand object. An item that matches
            // none is still parented and frozen, but no stand state changes.
            if (selectItem == maintenance_stand.stand_R2)
            {
                // stand_R1 moves under a pivot on the bike's rear fork. stand_R2 is turned 52
                // degrees so the first frame shows the angle stand_R_rotateOn starts from.
                maintenance_stand.stand_R1.transform.SetParent(maintenance_stand.JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot/maintenance_stand_rear").transform);
                maintenance_stand.stand_R2.transform.Rotate(0f, 52f, 0f);
                maintenance_stand.stand_R2_g.Fitted = true;
                maintenance_stand.stand_R_coll.SetActive(true);
                StartCoroutine("stand_R_rotateOn");
                isStand_R_Runing = true;
            }
            if (selectItem == maintenance_stand.stand_F2)
            {
                // stand_F1 is placed at zero offset under a pivot on the bike's frame.
                maintenance_stand.stand_F2.transform.localPosition = new Vector3(0.09076637f, 0f, -0.3415871f);
                maintenance_stand.stand_F1.transform.SetParent(maintenance_stand.JONNEZ.transform.Find("MESH/frame/pivot/maintenance_stand_front").transform);
                maintenance_stand.stand_F1.transform.localPosition = new Vector3(0f, 0f, 0f);
                maintenance_stand.stand_F1.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                maintenance_stand.stand_F2_g.Fitted = true;
                maintenance_stand.stand_F_coll.SetActive(true);
                StartCoroutine("stand_F_rotateOn");
                isStand_F_Runing = true;
            }
            if (selectItem == maintenance_stand.stand_F3)
            {
                maintenance_stand.stand_F3_g.Fitted = true;
                maintenance_stand.stand_F3_coll.SetActive(true);
                StartCoroutine("stand_F3_On");
                isStand_F3_Runing = true;
            }
        }

        /// <summary>
        /// Undoes Attach for raycastHitItem: plays the disassemble sound, tags it PART and
        /// unparents it, then gives it a non-kinematic body with continuous collision and a solid
        /// collider. raycastHitItem must be set first, or this throws.
        /// </summary>
        public void Detach()
        {
            MasterAudio.PlaySound3DAndForget("CarBuilding", raycastHitItem.transform, variationName: "disassemble");
            raycastHitItem.tag = "PART";
            raycastHitItem.transform.SetParent(null);
            raycastHitItem.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
            raycastHitItem.GetComponent<Rigidbody>().isKinematic = false;
            raycastHitItem.GetComponent<Collider>().isTrigger = false;
        }

        /// <summary>
        /// Casts a ray 1 unit long from the mouse through the main camera, filtered by a fixed
        /// layer mask, and walks every hit. A hit on a fitted stand sets mouseOver and clears
        /// PickedPart. Pressing both buttons while that stand's swing is idle records the stand,
        /// marks it unfitted and starts its Off coroutine.
        /// </summary>
        public void Raycast()
        {
            // Camera.main is null when no enabled camera is tagged MainCamera; then nothing
            // happens.
            if (Camera.main != null)
            {
                RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), 1f, 524288);
                foreach (RaycastHit hit in hits)
                {
                    if (maintenance_stand.stand_R2_g.Fitted && hit.collider.gameObject == maintenance_stand.stand_R2)
                    {
                        mouseOver = true;
                        pickedPart.Value = "";
                        // Both mouse buttons must go down in the same frame to remove a stand, and
                        // not while its swing still runs.
                        if (Input.GetMouseButtonDown(1) && Input.GetMouseButtonDown(0) && !isStand_R_Runing)
                        {
                            raycastHitItem = hit.transform.gameObject;
                            guiDisassemble.Value = false;
                            // Fitted goes false at once, so on the next frame a hit on this stand
                            // no longer matches this branch.
                            maintenance_stand.stand_R2_g.Fitted = false;
                            StartCoroutine("stand_R_rotateOff");
                            isStand_R_Runing = true;
                        }
                    }
                    else if (maintenance_stand.stand_F2_g.Fitted && hit.collider.gameObject == maintenance_stand.stand_F2)
                    {
                        mouseOver = true;
                        pickedPart.Value = "";
                        if (Input.GetMouseButtonDown(1) && Input.GetMouseButtonDown(0) && !isStand_F_Runing)
                        {
                            raycastHitItem = hit.transform.gameObject;
                            guiDisassemble.Value = false;
                            maintenance_stand.stand_F2_g.Fitted = false;
                            StartCoroutine("stand_F_rotateOff");
                            isStand_F_Runing = true;
                        }
                    }
                    else if (maintenance_stand.stand_F3_g.Fitted && hit.collider.gameObject == maintenance_stand.stand_F3)
                    {
                        mouseOver = true;
                        pickedPart.Value = "";
                        if (Input.GetMouseButtonDown(1) && Input.GetMouseButtonDown(0) && !isStand_F3_Runing)
                        {
                            raycastHitItem = hit.transform.gameObject;
                            guiDisassemble.Value = false;
                            maintenance_stand.stand_F3_g.Fitted = false;
                            StartCoroutine("stand_F3_Off");
                            isStand_F3_Runing = true;
                        }
                    }
                    else if (mouseOver)
                    {
                        mouseOver = false;
                        guiDisassemble.Value = false;
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every child of the target. Object.Destroy is deferred to the end of the frame,
        /// so the children stay in the transform while the loop walks them.
        /// </summary>
        public void deleteChild(GameObject targetGameobject)
        {
            foreach (Transform item in targetGameobject.transform)
            {
                UnityEngine.Object.Destroy(item.gameObject);
            }
        }

        /// <summary>
        /// Copies the three gParts' Fitted flags into this component's public fields.
        /// </summary>
        private void partCheck()
        {
            stand_F2_Fitted = maintenance_stand.stand_F2_g.Fitted;
            stand_F3_Fitted = maintenance_stand.stand_F3_g.Fitted;
            stand_R2_Fitted = maintenance_stand.stand_R2_g.Fitted;
        }

        /// <summary>
        /// Each frame, resets PickedPart to empty when it holds either of these two values.
        /// </summary>
        public void Update()
        {
            if (pickedPart.Value == "stand_coll_R")
            {
                pickedPart.Value = "";
            }
            if (pickedPart.Value == "stand_coll_F")
            {
                pickedPart.Value = "";
            }
        }
    }
}
