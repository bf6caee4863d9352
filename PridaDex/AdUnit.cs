/*
 * Holds one registered ad object with its impression and click children and four corner points.
 */
using UnityEngine;

namespace PridaDex
{
    internal class AdUnit
    {
        public GameObject gameObject;
        public GameObject impressionObject;
        public GameObject clickObject;
        public Vector3[] cornerPoints = new Vector3[4];
    }
}
