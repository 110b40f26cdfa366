/*
 * Holds one part's saved number, name, position and per-axis rotation values.
 */
using UnityEngine;
namespace maintenance_stand {
	public class SaveDataParts {
		public int number;

		public string name;

		public Vector3 pos;

		public float rotX;

		public float rotY;

		public float rotZ;
	}
}
