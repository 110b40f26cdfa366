/*
 * Tests drive the maintenance stand mod through a scripted Game harness: each test starts a game
 * on its own temporary mods folder, feeds it text commands, and checks the mod's static fields,
 * PlayMaker globals and the save file. Run captures what commands print, so sounds and errors can
 * be asserted as text. Loose and Fitted bundle the state expected of a free stand and of one
 * attached to its anchor. Vectors are compared through ToString, so expected values are exact
 * strings.
 */
using System;
using System.IO;
using HutongGames.PlayMaker;
using MSCLoader;
using UnityEngine;
using Xunit;
using Mod = maintenance_stand.maintenance_stand;

// The engine and the mod keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StandTests
{
    /// <summary>
    /// Local position every stand has right after load or reset, as Vector3.ToString prints it.
    /// </summary>
    const string Spot = "(-23.91083, -0.2, 4.953553)";
    /// <summary>
    /// Fits all three stands in the order the prompt rules allow: the middle stand only prompts
    /// once the cowl is off. The final wait 15 lets the last swing finish, as the single-fit tests
    /// do.
    /// </summary>
    const string FitAll = "hold rear; touch rear; click; hold front; touch front; click; cowl off; hold middle; touch middle; click; wait 15";

    /// <summary>
    /// Starts the game through the example, with a temporary mods folder holding the bundle.
    /// </summary>
    static Game Start(bool withBike = true)
    {
        // A fresh temporary directory per call keeps one test's save file out of the next; the
        // bundle is copied from the test build output, so File.Copy throws if it was not deployed
        // there.
        string mods = Directory.CreateTempSubdirectory().FullName, assets = Path.Combine("Assets", "g_maintenance_stand");
        Directory.CreateDirectory(Path.Combine(mods, assets));
        File.Copy(Path.Combine(AppContext.BaseDirectory, assets, "maintenance_stand.unity3d"), Path.Combine(mods, assets, "maintenance_stand.unity3d"));
        return new Game(withBike, mods);
    }

    /// <summary>
    /// Runs commands separated by ';' and gives what they print.
    /// </summary>
    static string Run(Game game, string commands) => Output(() => Array.ForEach(commands.Split(';'), c => game.Do(c.Trim())));

    /// <summary>
    /// Swaps Console.Out for a StringWriter and restores the old writer in finally, so a throwing
    /// action cannot leave later tests writing into a discarded buffer.
    /// </summary>
    static string Output(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// Global PlayMaker flag that the tests read as whether the assemble prompt is showing.
    /// </summary>
    static bool Assembling => PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIassemble").Value;

    static FsmString PickedPart => PlayMakerGlobals.Instance.Variables.FindFsmString("PickedPart");

    /// <summary>
    /// Resolved through ModLoader.ModsFolder, so it lands inside the current test's temporary
    /// folder.
    /// </summary>
    static string SaveFile => Path.Combine(ModLoader.ModsFolder, "Config", "g_maintenance_stand", "g_maintenance_stand.save");

    /// <summary>
    /// A free stand: unparented, not fitted, tagged as a pickable PART and driven by physics.
    /// </summary>
    static void Loose(GameObject stand)
    {
        Assert.Null(stand.transform.parent);
        Assert.False(stand.GetComponent<maintenance_stand.gPart>().Fitted);
        Assert.Equal("PART", stand.tag);
        Assert.False(stand.GetComponent<Rigidbody>().isKinematic);
    }

    /// <summary>
    /// A fitted stand: parented to its anchor collider, untagged, a kinematic trigger, with its
    /// final yaw checked as text.
    /// </summary>
    static void Fitted(GameObject stand, Collider anchor, string angles)
    {
        Assert.Same(anchor.transform, stand.transform.parent);
        Assert.True(stand.GetComponent<maintenance_stand.gPart>().Fitted);
        Assert.Equal("Untagged", stand.tag);
        Assert.True(stand.GetComponent<Rigidbody>().isKinematic);
        Assert.True(stand.GetComponent<Collider>().isTrigger);
        Assert.Equal(angles, stand.transform.localEulerAngles.ToString());
    }

    [Fact]
    public void Load_SpawnsStandsAndBuildsAnchorsOnTheBike()
    {
        Game game = Start();
        Assert.Equal("maintenance stand Rear(itemx)", Mod.stand_R2.name);
        Assert.Equal("maintenance stand Front(itemx)", Mod.stand_F2.name);
        Assert.Equal("maintenance stand Middle(itemx)", Mod.stand_F3.name);
        foreach (GameObject stand in new[] { Mod.stand_R2, Mod.stand_F2, Mod.stand_F3 })
        {
            Assert.Same(stand, GameObject.Find(stand.name));
            Loose(stand);
            Assert.Equal(Spot, stand.transform.localPosition.ToString());
            Assert.Equal("(270, 0, 270)", stand.transform.localEulerAngles.ToString());
        }
        // Each anchor sits at a fixed path in the bike hierarchy; rear under the swingarm pivot,
        // front and middle under frame pivots.
        Assert.Same(Mod.stand_R2_target_c.transform, game.Bike.transform.Find("LOD/Suspension/ForkRear/Pivot/fork/pivot/maintenance_stand_rear"));
        Assert.Same(Mod.stand_F2_target_c.transform, game.Bike.transform.Find("MESH/frame/pivot/maintenance_stand_front"));
        Assert.Same(Mod.stand_F3_target_c.transform, game.Bike.transform.Find("MESH/frame/pivot2/maintenance_stand_front3"));
        Assert.All(new[] { Mod.stand_R2_target_c, Mod.stand_F2_target_c, Mod.stand_F3_target_c }, c => Assert.True(c.isTrigger && c.radius == 0.1f));
        Assert.All(new[] { Mod.stand_R_coll, Mod.stand_F_coll, Mod.stand_F3_coll }, c => Assert.False(c.activeSelf));
        Assert.Same(game.Bike, Mod.partMagnet.gameObject);
    }

    [Fact]
    public void Load_WithoutTheBikeMod_ErrorsAndLeavesSavesAlone()
    {
        Game game = null;
        // The missing-mod error is printed during Start itself, so Output wraps the Start call and
        // assigns game from inside the lambda.
        Assert.Contains("Error: [maintenance stand for NSR50] This MOD need", Output(() => game = Start(false)));
        Assert.Null(GameObject.Find("maintenance stand Rear(itemx)"));
        // Without the bike, these commands print nothing, and save neither creates nor overwrites
        // the save file, as the next lines check.
        Assert.Equal("", Run(game, "wait 3; save; reset"));
        Assert.False(File.Exists(SaveFile));
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
        File.WriteAllText(SaveFile, "kept");
        game.Do("save");
        Assert.Equal("kept", File.ReadAllText(SaveFile));
    }

    [Fact]
    public void Fit_EachStandSwingsOntoItsAnchor()
    {
        Game game = Start();
        Run(game, "hold front; touch front");
        Assert.True(Assembling);
        // Click starts the fit and plays the assemble sound at once; the stand then swings over
        // the 15-step wait.
        Assert.Contains("sound CarBuilding/assemble at maintenance stand Front(itemx)", Run(game, "click"));
        // Mid-swing yaw is 318, ending at 4, while the bike itself stays unrotated.
        Assert.Equal("(0, 318, 0)", Mod.stand_F2.transform.localEulerAngles.ToString());
        Assert.Equal("(0, 0, 0)", game.Bike.transform.localEulerAngles.ToString());
        Run(game, "wait 15");
        Fitted(Mod.stand_F2, Mod.stand_F2_target_c, "(0, 4, 0)");
        Assert.Same(Mod.stand_F2_target_c.transform, Mod.stand_F1.transform.parent);
        Assert.True(Mod.stand_F_coll.activeSelf);
        Assert.Equal("(0.090766, 0, -0.341587)", Mod.stand_F_coll.transform.localPosition.ToString());
        Assert.Equal("col_stand_F_c1", Mod.stand_F2_c.sharedMesh.name);

        Run(game, "hold rear; touch rear; click");
        Assert.Equal("(0, 48, 0)", Mod.stand_R2.transform.localEulerAngles.ToString());
        Run(game, "wait 15");
        Fitted(Mod.stand_R2, Mod.stand_R2_target_c, "(0, 5, 0)");
        // Fitting the rear stand re-angles the already fitted front stand from 4 to 358.
        Assert.Equal("(0, 358, 0)", Mod.stand_F2.transform.localEulerAngles.ToString());
        Assert.Equal("(90, 5, 0)", Mod.stand_R_coll.transform.localEulerAngles.ToString());
        Assert.Same(Mod.stand_R2_target_c.transform, Mod.stand_R1.transform.parent);

        Run(game, "cowl off; hold middle; touch middle; click");
        Assert.Equal("(0, 36, 0)", Mod.stand_F3_coll.transform.localEulerAngles.ToString());
        // Fitting the middle stand moves the bike to a fixed position.
        Assert.Equal("(-23.4, 0.05, 5.6)", game.Bike.transform.localPosition.ToString());
        Run(game, "wait 15");
        Fitted(Mod.stand_F3, Mod.stand_F3_target_c, "(0, 0, 0)");
        Assert.True(Mod.stand_F3_coll.activeSelf);
        Assert.Equal("(0, 0, 0)", Mod.stand_F3_coll.transform.localEulerAngles.ToString());
    }

    [Fact]
    public void Fit_PromptsOnlyForAHeldLooseStandAtItsOwnAnchor()
    {
        Game game = Start();
        // Holding the middle stand at its anchor with the cowl on gives no prompt and throws
        // nothing.
        Assert.DoesNotContain("Exception", Run(game, "hold middle; touch middle; leave"));
        Assert.False(Assembling);
        Run(game, "hold rear; touch rear; wait 3");
        Assert.True(Assembling);
        Run(game, "leave");
        Assert.False(Assembling);
        // An anchor only prompts while a stand is held; after a drop there is none.
        Run(game, "touch rear; drop");
        Assert.False(Assembling);

        // A stand prompts only at its own anchor.
        Run(game, "hold rear; touch front");
        Assert.False(Assembling);
        Run(game, "leave; hold middle; touch middle");
        Assert.False(Assembling);
        Run(game, "leave; cowl off; touch middle");
        Assert.True(Assembling);

        Run(game, "leave; hold front");
        // Setting the held object's layer to 19 is enough to suppress the prompt.
        game.Hand.held.layer = 19;
        Run(game, "touch front");
        Assert.False(Assembling);

        // Holding the now fitted rear stand at its anchor gives no prompt, so only loose stands
        // can be fitted.
        Run(game, "hold rear; touch rear; click; wait 15; hold rear; touch rear");
        Assert.False(Assembling);
    }

    [Fact]
    public void Remove_SwingsEachStandOffAndReleasesIt()
    {
        Game game = Start();
        Run(game, FitAll);
        // Looking at a fitted stand and pressing both buttons starts the reverse swing.
        Run(game, "look rear; both");
        Assert.Equal("(0, 8, 0)", Mod.stand_R2.transform.localEulerAngles.ToString());
        // The disassemble sound comes when the swing ends and the stand is released.
        Assert.Contains("sound CarBuilding/disassemble at maintenance stand Rear(itemx)", Run(game, "wait 8"));
        Loose(Mod.stand_R2);
        Assert.False(Mod.stand_R2.GetComponent<Collider>().isTrigger);
        // A removed stand is solid again and uses continuous collision detection.
        Assert.Equal(CollisionDetectionMode.Continuous, Mod.stand_R2.GetComponent<Rigidbody>().collisionDetectionMode);
        Assert.Same(Mod.stand_R2.transform, Mod.stand_R1.transform.parent);
        Assert.False(Mod.stand_R_coll.activeSelf);
        // With the rear stand gone, the front stand returns from 358 to its single-stand yaw of 4.
        Assert.Equal("(0, 4, 0)", Mod.stand_F2.transform.localEulerAngles.ToString());

        Run(game, "look front; both");
        Assert.Equal("(0, 352, 0)", Mod.stand_F2.transform.localEulerAngles.ToString());
        Run(game, "wait 8");
        Loose(Mod.stand_F2);
        Assert.Same(Mod.stand_F2.transform, Mod.stand_F1.transform.parent);
        // The front collision mesh switches to a second mesh once its stand is off.
        Assert.Equal("col_stand_F_c2", Mod.stand_F2_c.sharedMesh.name);

        Run(game, "look middle; both");
        Assert.Equal("(0, 12, 0)", Mod.stand_F3_coll.transform.localEulerAngles.ToString());
        Run(game, "wait 4");
        Loose(Mod.stand_F3);
        Assert.False(Mod.stand_F3_coll.activeSelf);

        Run(game, "hold rear; touch rear; click; wait 15");
        // A stand refitted alone ends at 0 yaw, unlike 5 when fitted after the front stand, so the
        // final angle depends on which stands are already on.
        Fitted(Mod.stand_R2, Mod.stand_R2_target_c, "(0, 0, 0)");
    }

    [Fact]
    public void Remove_NeedsBothButtonsNearTheBikeOnTheStand()
    {
        Game game = Start();
        // A click alone while looking at the fitted rear stand does not remove it.
        Run(game, "hold rear; touch rear; click; wait 15; look rear; click");
        PickedPart.Value = "bolt";
        Run(game, "wait 1");
        // One tick clears PickedPart whether it names an unrelated part or the rear collision
        // part.
        Assert.Equal("", PickedPart.Value);
        // Far from the bike, or while looking at an anchor with no stand, both buttons leave the
        // rear stand fitted.
        Run(game, "at -33.4 0.4 5.45; look rear; both; at -23.35 0.4 5.45; look front; both");
        Assert.True(Mod.stand_R2_g.Fitted);
        PickedPart.Value = "stand_coll_R";
        Run(game, "wait 1");
        Assert.Equal("", PickedPart.Value);
    }

    [Fact]
    public void SaveAndRestore_FitsSavedStandsAgain()
    {
        Game game = Start();
        // The middle stand is only dropped, so it is saved as a loose stand at the drop position.
        Run(game, "hold front; touch front; click; hold rear; touch rear; click; hold middle; drop; wait 15; save");
        Assert.True(File.Exists(SaveFile));
        GameObject oldRear = Mod.stand_R2;
        Run(game, "reload; wait 15");
        // Reload spawns new stand objects rather than keeping the old ones.
        Assert.NotSame(oldRear, Mod.stand_R2);
        Fitted(Mod.stand_R2, Mod.stand_R2_target_c, "(0, 5, 0)");
        // The restored front stand takes 358, its yaw alongside the rear stand.
        Fitted(Mod.stand_F2, Mod.stand_F2_target_c, "(0, 358, 0)");
        Loose(Mod.stand_F3);
        Assert.Equal("(-23.35, 0.4, 5.45)", Mod.stand_F3.transform.localPosition.ToString());

        Run(game, "look rear; both; wait 8");
        Loose(Mod.stand_R2);
    }

    [Fact]
    public void Reset_PutsFreshStandsAtTheStart()
    {
        Game game = Start();
        Run(game, "hold rear; touch rear; click; hold front; touch front; click; hold middle; drop; wait 15");
        GameObject oldRear = Mod.stand_R2, oldR1 = Mod.stand_R1, oldFront = Mod.stand_F2, oldF1 = Mod.stand_F1, middle = Mod.stand_F3;
        Run(game, "reset");
        // Unity objects compare false once destroyed, so this proves the fitted stands and their
        // R1/F1 children were destroyed.
        Assert.False(oldRear || oldR1 || oldFront || oldF1);
        // The loose middle stand is kept and moved back rather than replaced.
        Assert.Same(middle, Mod.stand_F3);
        foreach (GameObject stand in new[] { Mod.stand_R2, Mod.stand_F2, Mod.stand_F3 })
        {
            Assert.Same(stand, GameObject.Find(stand.name));
            Loose(stand);
            Assert.Equal(Spot, stand.transform.localPosition.ToString());
            Assert.Equal("(270, 0, 270)", stand.transform.localEulerAngles.ToString());
        }
        Assert.False(Mod.stand_R_coll.activeSelf || Mod.stand_F_coll.activeSelf);
        Assert.Equal("(90, 52, 0)", Mod.stand_R_coll.transform.localEulerAngles.ToString());
        Assert.Equal("(0, 314, 0)", Mod.stand_F_coll.transform.localEulerAngles.ToString());

        Run(game, "hold rear; touch rear; click; wait 15");
        Fitted(Mod.stand_R2, Mod.stand_R2_target_c, "(0, 0, 0)");
    }
}
