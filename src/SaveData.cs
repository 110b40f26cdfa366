/*
 * Serializable containers for save data: one list per maintenance stand, each entry holding a
 * position, a rotation and whether that stand is fitted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace maintenance_stand
{
    /// <summary>
    /// Root save object; each list starts empty, so a new SaveData has empty lists rather than null
    /// ones.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        public List<SaveDataList_stand_R> stand_R = new List<SaveDataList_stand_R>();

        public List<SaveDataList_stand_F2> stand_F2 = new List<SaveDataList_stand_F2>();

        public List<SaveDataList_stand_F3> stand_F3 = new List<SaveDataList_stand_F3>();
    }

    [Serializable]
    public class SaveDataList_stand_R
    {
        public Vector3 pos;

        public Vector3 rot;

        public bool Fitted;
    }

    [Serializable]
    public class SaveDataList_stand_F2
    {
        public Vector3 pos;

        public Vector3 rot;

        public bool Fitted;
    }

    [Serializable]
    public class SaveDataList_stand_F3
    {
        public Vector3 pos;

        public Vector3 rot;

        public bool Fitted;
    }
}
