// Stand-in for the Unity engine: Camera, converting between screen and world points with the
// camera's transform and projection (no image is rendered). The viewport is the whole screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;

		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		// The enabled camera tagged "MainCamera", else any enabled camera. A scene always holds a main
		// camera, so when none is live one is made the way a 2D UI scene has it: orthographic, size 1,
		// at the origin.
		public static Camera main
		{
			get
			{
				Camera any = null;
				foreach (Camera cam in allCameras)
				{
					if (cam.CompareTag("MainCamera")) return cam;
					if (any == null) any = cam;
				}
				if (any != null) return any;
				var go = new GameObject("Main Camera");
				go.tag = "MainCamera";
				Camera made = go.AddComponent<Camera>();
				made.orthographic = true;
				made.orthographicSize = 1f;
				made.nearClipPlane = -10f;
				made.farClipPlane = 10f;
				return made;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera cam = (Camera)o;
					if (cam.isActiveAndEnabled) list.Add(cam);
				}
				return list.ToArray();
			}
		}

		// Half the view's height at the given distance in front of the camera.
		float HalfHeightAt(float distance)
		{
			if (orthographic) return orthographicSize;
			return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * distance;
		}

		// position: x, y in pixels, z the distance in world units in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeightAt(position.z);
			float nx = position.x / Screen.width * 2f - 1f;
			float ny = position.y / Screen.height * 2f - 1f;
			var local = new Vector3(nx * halfH * aspect, ny * halfH, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = HalfHeightAt(local.z);
			if (halfH == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
			float nx = local.x / (halfH * aspect);
			float ny = local.y / halfH;
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 onNear = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) return new Ray(onNear, transform.rotation * Vector3.forward);
			return new Ray(onNear, onNear - transform.position);
		}
	}
}
