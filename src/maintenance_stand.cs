/*
 * Adds three maintenance stands (rear, front and middle) as movable items for the bike from the
 * companion NSR50 mod, each with a trigger target on the bike that it can attach to. OnLoad checks
 * for that mod and clones the stands from an asset bundle. It then builds pivot objects and
 * kinematic trigger targets inside the bike's hierarchy, restores each stand's fitted flag and
 * pose from the save file, and reattaches fitted stands through one shared PartMagnet. While the
 * player is within two units of the bike, Update lets that PartMagnet raycast each frame, and the
 * gPart component on each stand forwards its trigger events to it. OnSave writes one entry per
 * stand, and the settings Reset button detaches fitted stands and returns all three to a default
 * spot.
 */
using System;
using UnityEngine;
using MSCLoader;
using HutongGames.PlayMaker;


namespace maintenance_stand
{
    public class maintenance_stand : Mod
    {
        public override string ID => "g_maintenance_stand";
        public override string Name => "maintenance stand for NSR50";
        public override string Author => "garsavo";
        public override string Version => "1.0";
        /// <summary>
        /// True so that LoadAssets.LoadBundle in OnLoad can read the bundle from this mod's assets
        /// folder.
        /// </summary>
        public override bool UseAssetsFolder => true;

        /// <summary>
        /// Held only during OnLoad; the bundle is unloaded once the prefabs are read.
        /// </summary>
        private static AssetBundle ab;
        /// <summary>
        /// The names ending in "a" keep the loaded prefabs as templates, so resetStand can build
        /// fresh copies. stand_R2, stand_F2 and stand_F3 are the live copies. The *_coll fields
        /// first hold prefabs and are then overwritten by their clones.
        /// </summary>
        public static GameObject stand_R1, stand_R2, stand_R2a, stand_R_coll, stand_F1, stand_F2, stand_F2a, stand_F_coll, stand_F3, stand_F3a, stand_F3_coll;
        public static GameObject stand_F2_c1, stand_F2_c2;
        /// <summary>
        /// Trigger spheres on the bike that mark where each stand attaches; OnLoad hands them to
        /// PartMagnet.selectCollider together with the matching stand.
        /// </summary>
        public static SphereCollider stand_R2_target_c, stand_F2_target_c, stand_F3_target_c;
        public static MeshCollider stand_F2_c;
        /// <summary>
        /// The single instance added to the bike; gPart and isDistance reach it through this static
        /// field.
        /// </summary>
        public static PartMagnet partMagnet;
        public static GameObject JONNEZ;

        GameObject player;
        /// <summary>
        /// Default pose for stands that are not fitted, used when there is no save data and on
        /// reset. The stands have no parent, so this local pose is also their world pose.
        /// </summary>
        private static Vector3 newpos;
        private static Vector3 newang;
        public static GameObject lower_cowl;
        /// <summary>
        /// Set once in OnLoad; resetStand, OnSave and Update return early when it is false, because
        /// without the bike the fields below are never assigned.
        /// </summary>
        public static bool isMOD;
        public static gPart stand_R2_g, stand_F2_g, stand_F3_g, selectItem_g;
        
        public override void OnLoad()
        {
            //MOD有効化確認
            isMOD = ModLoader.IsModPresent("g_NSR50_SA");
            // Returning here leaves every stand field null, so the isMOD guards elsewhere must
            // stay in place.
            if (!isMOD)
            {
                ModConsole.Error("[maintenance stand for NSR50] This MOD need \"HONDA NSR50\"MOD. ");
                return;
            }

            //アセットインポート
            ab = LoadAssets.LoadBundle(this, "maintenance_stand.unity3d");

            stand_R2a = ab.LoadAsset("stand_R2.prefab") as GameObject;
            stand_R_coll = ab.LoadAsset("stand_coll_R.prefab") as GameObject;

            stand_F2a = ab.LoadAsset("stand_F2.prefab") as GameObject;
            stand_F_coll = ab.LoadAsset("stand_coll_F.prefab") as GameObject;

            stand_F3a = ab.LoadAsset("stand_F3.prefab") as GameObject;
            stand_F3_coll = ab.LoadAsset("stand_coll_F3.prefab") as GameObject;

            stand_F2_c1 = ab.LoadAsset("col_stand_F_c1.fbx") as GameObject;
            stand_F2_c2 = ab.LoadAsset("col_stand_F_c2.fbx") as GameObject;

            // Unload(false) frees the bundle but keeps the assets already loaded, so stand_R2a,
            // stand_F2a and stand_F3a stay usable for resetStand.
            ab.Unload(false);

            //prefab複製
            stand_R2 = GameObject.Instantiate(stand_R2a);
            // Replaces the prefab reference with its clone; from here on stand_R_coll names the
            // scene object.
            stand_R_coll = GameObject.Instantiate(stand_R_coll);


            stand_F2 = GameObject.Instantiate(stand_F2a);
            stand_F_coll = GameObject.Instantiate(stand_F_coll);

            stand_F3 = GameObject.Instantiate(stand_F3a);
            stand_F3_coll = GameObject.Instantiate(stand_F3_coll);

            // The bike must already exist when OnLoad runs; if Find returns null, the next line
            // throws.
            JONNEZ = GameObject.Find("NSR50(Clone)");
            lower_cowl = JONNEZ.transform.Find("MESH/frame/lower_cowl(Clone)").gameObject;
            player = GameObject.Find("PLAYER");

            //オブジェクトに名前付ける
            stand_R2.name = ("maintenance stand Rear(itemx)");
            stand_F2.name = ("maintenance stand Front(itemx)");
            stand_F3.name = ("maintenance stand Middle(itemx)");

            stand_R1 = stand_R2.transform.Find("stand_R1").gameObject;
            stand_F1 = stand_F2.transform.Find("stand_F1").gameObject;

            stand_F2_c = stand_F2.GetComponent<MeshCollider>();

            newpos = new Vector3(-23.91083f, -0.2f, 4.953553f);
            newang = new Vector3(-90f, 0f, -90f);

            stand_R2.transform.localScale = new Vector3(1, 1, 1);
            stand_F2.transform.localScale = new Vector3(1, 1, 1);
            stand_F3.transform.localScale = new Vector3(1, 1, 1);

            //標準体ボディ編集リアstand
            GameObject frame_R = new GameObject("pivot");
            // The pivot hangs under the rear fork, so the rear target moves with the suspension.
            // The following lines look the same object up again by its path.
            frame_R.transform.SetParent(JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork").transform);
            JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot").transform.localPosition = new Vector3(-0.3251977f, -0.002047885f, -0.0129534f);
            JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot").transform.localEulerAngles = new Vector3(0, 11.22832f, 0);

            GameObject maintenance_stand_rear = new GameObject("maintenance_stand_rear");
            maintenance_stand_rear.AddComponent<SphereCollider>();
            maintenance_stand_rear.transform.SetParent(JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot").transform);
            // A kinematic Rigidbody lets the trigger sphere report contacts while physics never
            // moves it away from the pivot.
            JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot/maintenance_stand_rear").gameObject.AddComponent<Rigidbody>();
            JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot/maintenance_stand_rear").gameObject.GetComponent<Rigidbody>().
                isKinematic = true;
            stand_R2_target_c = JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot/maintenance_stand_rear").transform.GetComponent<SphereCollider>();
            stand_R2_target_c.transform.localPosition = new Vector3(0, 0, 0);
            stand_R2_target_c.transform.localEulerAngles = new Vector3(0, 0, 0);
            // As a trigger of radius 0.1, the sphere detects a stand that comes close without
            // pushing it.
            stand_R2_target_c.isTrigger = true;
            stand_R2_target_c.radius = 0.1f;

            //標準体ボディ編集フロントstand
            GameObject frame_F = new GameObject("pivot");
            // The front target sits on the frame rather than the suspension, so it follows the
            // body.
            frame_F.transform.SetParent(JONNEZ.transform.Find("MESH/frame").transform);
            JONNEZ.transform.Find("MESH/frame/pivot").transform.localPosition = new Vector3(0.3590369f, 0, -0.01325419f);
            JONNEZ.transform.Find("MESH/frame/pivot").transform.localEulerAngles = new Vector3(0, 0, 0);

            GameObject maintenance_stand_front = new GameObject("maintenance_stand_front");
            maintenance_stand_front.AddComponent<SphereCollider>();
            maintenance_stand_front.transform.SetParent(JONNEZ.transform.Find("MESH/frame/pivot").transform);
            JONNEZ.transform.Find("MESH/frame/pivot/maintenance_stand_front").gameObject.AddComponent<Rigidbody>();
            JONNEZ.transform.Find("MESH/frame/pivot/maintenance_stand_front").gameObject.GetComponent<Rigidbody>().
                isKinematic = true;
            stand_F2_target_c = JONNEZ.transform.Find("MESH/frame/pivot/maintenance_stand_front").transform.GetComponent<SphereCollider>();
            stand_F2_target_c.transform.localPosition = new Vector3(0, 0, 0);
            stand_F2_target_c.transform.localEulerAngles = new Vector3(0, 0, 0);
            stand_F2_target_c.isTrigger = true;
            stand_F2_target_c.radius = 0.1f;

            //標準体ボディ編集フロントstand
            GameObject frame_F3 = new GameObject("pivot2");
            frame_F3.transform.SetParent(JONNEZ.transform.Find("MESH/frame").transform);
            JONNEZ.transform.Find("MESH/frame/pivot2").transform.localPosition = new Vector3(0.2097625f, 0, -0.2055044f);
            JONNEZ.transform.Find("MESH/frame/pivot2").transform.localEulerAngles = new Vector3(0, 0, 0);

            GameObject maintenance_stand_front3 = new GameObject("maintenance_stand_front3");
            maintenance_stand_front3.AddComponent<SphereCollider>();
            maintenance_stand_front3.transform.SetParent(JONNEZ.transform.Find("MESH/frame/pivot2").transform);
            JONNEZ.transform.Find("MESH/frame/pivot2/maintenance_stand_front3").gameObject.AddComponent<Rigidbody>();
            JONNEZ.transform.Find("MESH/frame/pivot2/maintenance_stand_front3").gameObject.GetComponent<Rigidbody>().
                isKinematic = true;
            stand_F3_target_c = JONNEZ.transform.Find("MESH/frame/pivot2/maintenance_stand_front3").transform.GetComponent<SphereCollider>();
            stand_F3_target_c.transform.localPosition = new Vector3(0, 0, 0);
            stand_F3_target_c.transform.localEulerAngles = new Vector3(0, 0, 0);
            stand_F3_target_c.isTrigger = true;
            stand_F3_target_c.radius = 0.1f;

            //組み付ける時に強制的に移動するcollider拡大版を設置
            stand_R_coll.transform.SetParent(JONNEZ.transform.
                Find("LOD/Suspension/ForkRear/Pivot/fork/pivot").transform);
            // The enlarged colliders sit at the pivots with fixed angles; resetStand restores
            // these same angles.
            stand_R_coll.transform.localPosition = new Vector3(0, 0, 0);
            stand_R_coll.transform.localEulerAngles = new Vector3(90, 52, 0);

            //組み付ける時に強制的に移動するcollider拡大版を設置
            stand_F_coll.transform.SetParent(JONNEZ.transform.
                Find("MESH/frame/pivot").transform);
            stand_F_coll.transform.localPosition = new Vector3(0.09076637f, 0, -0.3415872f);
            stand_F_coll.transform.localEulerAngles = new Vector3(0, -46, 0);

            stand_F3_coll.transform.SetParent(JONNEZ.transform.
                Find("MESH/frame/pivot2").transform);
            stand_F3_coll.transform.localPosition = new Vector3(0, 0, 0);
            stand_F3_coll.transform.localEulerAngles = new Vector3(0, 40, 0);

            // All three stay inactive after loading; nothing in this class turns them on.
            stand_R_coll.SetActive(false);
            stand_F_coll.SetActive(false);
            stand_F3_coll.SetActive(false);

            // Finds the same bike object as JONNEZ; the magnet must exist before the Attach calls
            // below.
            partMagnet = GameObject.Find("NSR50(Clone)").AddComponent<PartMagnet>();
            stand_R2.AddComponent<gPart>();
            stand_F2.AddComponent<gPart>();
            stand_F3.AddComponent<gPart>();

            stand_R2_g = stand_R2.GetComponent<gPart>();
            stand_F2_g = stand_F2.GetComponent<gPart>();
            stand_F3_g = stand_F3.GetComponent<gPart>();

            //セーブデータをロード
            var LoadData = SaveLoad.DeserializeSaveFile<SaveData>(this, "g_maintenance_stand.save");
            
            // Null when there is no save file; the stands then go to newpos unfitted. Index 0 is
            // read because OnSave writes exactly one entry per list.
            if (LoadData != null)
            {
                stand_F2_g.Fitted = LoadData.stand_F2[0].Fitted;
                stand_F2.transform.localPosition = LoadData.stand_F2[0].pos;
                stand_F2.transform.localEulerAngles = LoadData.stand_F2[0].rot;

                stand_F3_g.Fitted = LoadData.stand_F3[0].Fitted;
                stand_F3.transform.localPosition = LoadData.stand_F3[0].pos;
                stand_F3.transform.localEulerAngles = LoadData.stand_F3[0].rot;

                stand_R2_g.Fitted = LoadData.stand_R[0].Fitted;
                stand_R2.transform.localPosition = LoadData.stand_R[0].pos;
                stand_R2.transform.localEulerAngles = LoadData.stand_R[0].rot;
            }
            else
            {
                stand_F2.transform.localPosition = newpos;
                stand_F2.transform.localEulerAngles = newang;

                stand_F3.transform.localPosition = newpos;
                stand_F3.transform.localEulerAngles = newang;

                stand_R2.transform.localPosition = newpos;
                stand_R2.transform.localEulerAngles = newang;
            }


            // 取り付け状態ならば吸着させておく
            if (stand_F2_g.Fitted)
            {
                // selectItem and selectCollider are static, so each pair is set just before its
                // Attach call. Reordering these lines would attach one stand using another stand's
                // values.
                PartMagnet.selectItem = stand_F2;
                PartMagnet.selectCollider = stand_F2_target_c;
                partMagnet.Attach(true);
            }

            if (stand_F3_g.Fitted)
            {
                PartMagnet.selectItem = stand_F3;
                PartMagnet.selectCollider = stand_F3_target_c;
                partMagnet.Attach(true);
            }

            if (stand_R2_g.Fitted)
            {
                PartMagnet.selectItem = stand_R2;
                PartMagnet.selectCollider = stand_R2_target_c;
                partMagnet.Attach(true);
            }
        }

        /// <summary>
        /// A field initializer, so the button exists before ModSettings adds it; the callback is
        /// static and works only through static fields.
        /// </summary>
        Settings ResetButton = new Settings("Button", "Reset", resetStand);
        //設定関係
        public override void ModSettings()
        {
            Settings.AddButton(this, ResetButton);
        }

        //リセット処理
        public static void resetStand()
        {
            // Guards against a Reset press when the bike mod is absent and every field is null.
            if (!isMOD) return;

            // Only a fitted stand is rebuilt. The bike-side target is handed to deleteChild, and a
            // new copy is made from stand_F2a with a fresh gPart. The static fields are pointed at
            // that copy so later saves and resets read it.
            if (stand_F2_g.Fitted)
            {
                partMagnet.deleteChild(JONNEZ.transform.Find("MESH/frame/pivot/maintenance_stand_front").gameObject);

                stand_F2 = GameObject.Instantiate(stand_F2a);
                stand_F2.name = ("maintenance stand Front(itemx)");

                stand_F2.AddComponent<gPart>();
                stand_F2_g = stand_F2.GetComponent<gPart>();

                stand_F2_c = stand_F2.GetComponent<MeshCollider>();
                stand_F1 = stand_F2.transform.Find("stand_F1").gameObject;

                // The same angle OnLoad gave this collider, applied again so a fresh attach starts
                // from the loaded state.
                stand_F_coll.transform.localEulerAngles = new Vector3(0, -46, 0);
                stand_F_coll.SetActive(false);

                stand_F2_g.Fitted = false;
            }

            if (stand_F3_g.Fitted)
            {
                partMagnet.deleteChild(JONNEZ.transform.Find("MESH/frame/pivot2/maintenance_stand_front3").gameObject);

                stand_F3 = GameObject.Instantiate(stand_F3a);
                stand_F3.name = ("maintenance stand Middle(itemx)");

                stand_F3.AddComponent<gPart>();
                stand_F3_g = stand_F3.GetComponent<gPart>();

                // Same treatment as the front stand, using the middle stand's pivot2 target and
                // its 40-degree collider angle.
                stand_F3_coll.SetActive(false);
                stand_F3_coll.transform.localEulerAngles = new Vector3(0, 40, 0);

                stand_F3_g.Fitted = false;
            }

            if (stand_R2_g.Fitted)
            {
                // The rear target lies under the fork pivot, so deleteChild receives it by its
                // full suspension path.
                partMagnet.deleteChild(JONNEZ.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot/maintenance_stand_rear").gameObject);

                stand_R2 = GameObject.Instantiate(stand_R2a);
                stand_R2.name = ("maintenance stand Rear(itemx)");

                stand_R2.AddComponent<gPart>();
                stand_R2_g = stand_R2.GetComponent<gPart>();

                stand_R1 = stand_R2.transform.Find("stand_R1").gameObject;

                stand_R_coll.transform.localEulerAngles = new Vector3(90, 52, 0);
                stand_R_coll.SetActive(false);

                stand_R2_g.Fitted = false;
            }
            
            // All three stands move here whether or not they were fitted; an unfitted rear stand
            // left elsewhere also returns to newpos.
            stand_F2.transform.localPosition = newpos;
            stand_F2.transform.localEulerAngles = newang;

            stand_F3.transform.localPosition = newpos;
            stand_F3.transform.localEulerAngles = newang;

            stand_R2.transform.localPosition = newpos;
            stand_R2.transform.localEulerAngles = newang;
        }

        public override void OnSave()
        {
            // Without the bike mod the stand fields are null, so nothing is written.
            if (!isMOD) return;

            SaveData savedata = new SaveData();

            //シリアライズして、セーブする(取付状態、所定位置、所定角度)
            //stand_F2
            SaveDataList_stand_F2 savedataL_stand_F2 = new SaveDataList_stand_F2();
            savedataL_stand_F2.Fitted = stand_F2_g.Fitted;
            savedataL_stand_F2.pos = stand_F2.transform.localPosition;
            savedataL_stand_F2.rot = stand_F2.transform.localEulerAngles;
            // Each list gets exactly one entry, which OnLoad reads back at index 0.
            savedata.stand_F2.Add(savedataL_stand_F2);

            //stand_F3
            SaveDataList_stand_F3 savedataL_stand_F3 = new SaveDataList_stand_F3();
            savedataL_stand_F3.Fitted = stand_F3_g.Fitted;
            savedataL_stand_F3.pos = stand_F3.transform.localPosition;
            savedataL_stand_F3.rot = stand_F3.transform.localEulerAngles;
            savedata.stand_F3.Add(savedataL_stand_F3);

            //stand_R2
            SaveDataList_stand_R savedataL_stand_R = new SaveDataList_stand_R();
            savedataL_stand_R.Fitted = stand_R2_g.Fitted;
            savedataL_stand_R.pos = stand_R2.transform.localPosition;
            savedataL_stand_R.rot = stand_R2.transform.localEulerAngles;
            savedata.stand_R.Add(savedataL_stand_R);
            
            // Uses the same file name that OnLoad deserializes.
            SaveLoad.SerializeSaveFile<SaveData>(this, savedata,"g_maintenance_stand.save");
        }

        void isDistance()
        {
            // The raycast runs only near the bike. For example, with the bike at (0,0,0) and the
            // player at (1.5,0,1.5), the distance is about 2.12, so no raycast happens.
            if (Vector3.Distance(JONNEZ.transform.position, player.transform.position) <= 2.0)
            {
                partMagnet.Raycast();
            }
        }

        /// <summary>
        /// Runs every frame; the isMOD check comes first because JONNEZ and player are unset
        /// without the bike mod.
        /// </summary>
        public override void Update()
        {
            if (!isMOD) return;
            isDistance();
        }
    }

    /// <summary>
    /// Added to each stand copy in OnLoad and resetStand; it holds the saved fitted flag and passes
    /// the stand's trigger contacts to the shared magnet.
    /// </summary>
    public class gPart : MonoBehaviour
    {
        /// <summary>
        /// Read and written by OnLoad, resetStand and OnSave; it decides whether a stand is
        /// reattached on load and rebuilt on reset.
        /// </summary>
        public bool Fitted;

        void Start()
        {
        }

        /// <summary>
        /// Relies on maintenance_stand.partMagnet, which OnLoad assigns before any stand can touch
        /// a target.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            maintenance_stand.partMagnet.RelayOnTriggerEnter(other);
        }

        void OnTriggerExit(Collider other)
        {
            // Pairs with OnTriggerEnter so the magnet also learns when a stand leaves a target
            // sphere.
            maintenance_stand.partMagnet.RelayOnTriggerExit(other);
        }
    }
}
