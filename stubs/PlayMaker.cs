// Stand-in for the game's PlayMaker globals and its MasterAudio sound player, which cannot run
// outside the game: only the members that the mod calls, plus the list of globals that the host
// (example/) fills. A sound is printed: which one played at which object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class PlayMakerGlobals
    {
        public static PlayMakerGlobals Instance = new PlayMakerGlobals();
        public FsmVariables Variables = new FsmVariables();
    }

    public class FsmVariables
    {
        public List<NamedVariable> All = new List<NamedVariable>();

        public FsmBool FindFsmBool(string name) => All.OfType<FsmBool>().FirstOrDefault(v => v.Name == name);

        public FsmString FindFsmString(string name) => All.OfType<FsmString>().FirstOrDefault(v => v.Name == name);
    }

    public class NamedVariable
    {
        public string Name;
    }

    public class FsmBool : NamedVariable
    {
        public bool Value;
    }

    public class FsmString : NamedVariable
    {
        public string Value = "";
    }
}

namespace HutongGames.PlayMaker.Actions
{
    public static class MasterAudio
    {
        public static void PlaySound3DAndForget(string sType, Transform sourceTrans, string variationName = null) =>
            Console.WriteLine($"sound {sType}/{variationName} at {sourceTrans.gameObject.name}");
    }
}
