using UnityEngine;
using System.Collections.Generic;

namespace MemoryManagementTools {
	/// <summary>
	/// Pool of prefab instances keyed by component T. Stored instances are inactive and parented
	/// under storageContainer; handed-out instances have no parent.
	/// </summary>
	public class GameObjectPool<T> where T : MonoBehaviour {
		//the prefab that we create instances of
		private GameObject prefabGameObject;
		private Transform storageContainer;
		//the container of reused objects for storage
		private Stack<T> objects;
		//the number of objects created so far
		private int currentSize;
		//the maximum size of the Pool
		private int maxSize = int.MaxValue;

		public GameObjectPool(GameObject prefabPoolGameObject, Transform poolStorageContainer, int initialPoolSize, int maxPoolSize = int.MaxValue) {
			prefabGameObject = prefabPoolGameObject;

			storageContainer = poolStorageContainer;

			objects = new Stack<T>(initialPoolSize);
			currentSize = 0;
			maxSize = maxPoolSize;

			//Seed the Pool with the initial amount of items to preallocate memory
			for(int l_index = 0; l_index < initialPoolSize; ++l_index) {
				// Seeding counts toward currentSize, so an initialPoolSize above maxPoolSize
				// leaves New unable to create more objects.
				Store(MakeNew());
			}
		}

		/// <summary>
		/// Retrieves an instance and sets transform to 0,0,0. Creates a new one if no instance is availabe.
		/// </summary>
		public T New() {
			return New(Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Retrieves an instance and sets it to a certain transform. Creates a new one if no instance is available.
		/// </summary>
		/// <param name="startPosition">The position (Vector3) we want to start at.</param>
		public T New(Vector3 startPosition) {
			return New(startPosition, Quaternion.identity);
		}

		/// <summary>
		/// Retrieves an instance and sets it to a certain transform. Creates a new one if no instance is available.
		/// </summary>
		/// <param name="startPosition">The position (Vector3) we want to start at.</param>
		/// <param name="startRotation">The rotation (Quaternion) we want to start at.</param>
		public T New(Vector3 startPosition, Quaternion startRotation) {
			T output = null;

			// Popped objects stay inactive; the caller is responsible for activating them. Objects
			// created here come out active.
			if(objects.Count > 0) {
				//retrieve an object from storage
				output = objects.Pop();
				if(output != null && output.transform != null) {
					output.transform.position = startPosition;
					output.transform.rotation = startRotation;
				}
			} else if(currentSize < maxSize) {
				//storage is empty, so nothing could be retrieved. Instead, build a new instance
				output = MakeNew(startPosition, startRotation);
			}

			//detach the instance from the pool container
			if(output != null) {
				output.transform.SetParent(null);
			}
			return output;
		}

		/// <summary>
		/// Creates an instance and sets transform to 0,0,0.
		/// </summary>
		private T MakeNew() {
			return MakeNew(Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Creates an instance and sets it to a certain position.
		/// </summary>
		/// <param name="startPosition">The position (Vector3) we want to start at.</param>
		private T MakeNew(Vector3 startPosition) {
			return MakeNew(startPosition, Quaternion.identity);
		}

		/// <summary>
		/// Creates an instance and sets it to a certain position and rotation.
		/// </summary>
		/// <param name="startPosition">The position (Vector3) we want to start at.</param>
		/// <param name="startRotation">The rotation (Quaternion) we want to start at.</param>
		private T MakeNew(Vector3 startPosition, Quaternion startRotation) {
			T output = (Object.Instantiate(prefabGameObject, startPosition, startRotation) as GameObject).GetComponent<T>();

			// The count only grows; storing or destroying an instance never decrements it.
			currentSize++;

			output.transform.SetParent(storageContainer);
			return output;
		}

		/// <summary>
		/// Returns an obj to the storage Stack. Does not actually destroy the object. Deactivates the object and detaches it to the spawn point container.
		/// </summary>
		/// <param name="obj">The object we want to store.</param>
		public void Store(T obj) {
			obj.gameObject.SetActive(false);

			// Storing the same object twice pushes it twice, so it could be handed out twice.
			objects.Push(obj);

			obj.transform.SetParent(storageContainer);
		}
	}
}
