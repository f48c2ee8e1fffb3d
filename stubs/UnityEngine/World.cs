// Stands in for the Unity engine, which can't be had here: the camera, light, colliders, ray casts,
// touches and textures that the game scripts use. Not the engine's code.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	//! @brief An orthographic camera: its transform places it, orthographicSize is half the view's height
	public class Camera : Behaviour {
		public float orthographicSize = 5.0f;
		public int pixelWidth = 800;
		public int pixelHeight = 600;

		public Ray ScreenPointToRay(Vector3 position) {
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * pixelWidth / pixelHeight;
			Vector3 offset = new Vector3((position.x / pixelWidth * 2.0f - 1.0f) * halfWidth, (position.y / pixelHeight * 2.0f - 1.0f) * halfHeight, 0.0f);
			return new Ray(transform.position + transform.rotation * offset, transform.rotation * new Vector3(0.0f, 0.0f, 1.0f));
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * pixelWidth / pixelHeight;
			return new Vector3((local.x / halfWidth + 1.0f) * pixelWidth / 2.0f, (local.y / halfHeight + 1.0f) * pixelHeight / 2.0f, local.z);
		}
	}

	public class Light : Behaviour {
		public float intensity = 1.0f;
	}

	//! @brief A blank placeholder image
	public class Texture : Object {
	}

	public class Collider : Component {
	}

	//! @brief A box of the given size centred on its object, along the world axes
	public class BoxCollider : Collider {
		public Vector3 size = new Vector3(1.0f, 1.0f, 1.0f);
	}

	public struct RaycastHit {
		public float distance;
		public Collider collider;
	}

	public static class Physics {
		//! @brief Every active box that the ray passes through, with its distance along the ray
		public static RaycastHit[] RaycastAll(Ray ray) {
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>()) {
				Vector3 centre = box.transform.position;
				float near = 0.0f;
				float far = float.MaxValue;
				for (int i = 0; i < 3; i++) {
					float origin = ray.origin[i] - centre[i];
					float half = box.size[i] / 2.0f;
					if (ray.direction[i] == 0.0f) {
						far = Math.Abs(origin) > half ? -1.0f : far;
						continue;
					}
					float t1 = (-half - origin) / ray.direction[i];
					float t2 = (half - origin) / ray.direction[i];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near <= far) {
					hits.Add(new RaycastHit { distance = near, collider = box });
				}
			}
			return hits.ToArray();
		}
	}

	public struct Touch {
		public Vector2 position;
	}

	public static class Input {
		//! @brief The touches of the current frame, put there by the start; the frame loop empties it
		public static Touch[] touches = new Touch[0];
	}
}
