// Stand-in for Cinemachine's virtual camera, written for this project: the live virtual camera (active, enabled,
// highest Priority) has the main camera follow its target each frame, as Cinemachine's brain does.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public partial class CinemachineVirtualCamera : Behaviour
    {
        public Transform Follow { get; set; }
        public int Priority { get; set; } = 10;

        public static CinemachineVirtualCamera live =>
            FindObjectsOfType<CinemachineVirtualCamera>().Where(v => v.enabled).OrderByDescending(v => v.Priority).FirstOrDefault();

        internal static void MoveMainCamera()
        {
            CinemachineVirtualCamera v = live;
            Camera main = Camera.main;
            if (v == null || main == null || v.Follow == null) return;
            Vector3 f = v.Follow.position;
            main.transform.position = new Vector3(f.x, f.y, main.transform.position.z);
            main.transform.rotation = v.transform.rotation;
        }
    }
}
