using UnityEngine;

namespace GalriDex
{
    public class BasicMotionsRootmotionReset : MonoBehaviour
    {
        private Vector3 startLocalPosition;
        private Quaternion startLocalRotation;

        private void Start()
        {
            startLocalPosition = transform.localPosition;
            startLocalRotation = transform.localRotation;
        }

        // Puts back the local position and rotation the object had at Start.
        public void ResetPositionFromSMB()
        {
            transform.localPosition = startLocalPosition;
            transform.localRotation = startLocalRotation;
        }
    }
}
