/*
 * Keeps three pools of reusable NoteDisplay objects (notes, holds and connectors) behind a static
 * instance that Awake sets, so other code can borrow and return display objects through static
 * calls. The pools exist only after Setup has run SetupPools, which sizes each pool from the
 * global notes-on-screen level, caps it to the chart's counts and picks prefabs by the 2D, physics
 * and spin settings. Each static call returns null or false when no instance is alive.
 * CleanupPools drains the pools and destroys whatever it takes out.
 */
using UnityEngine;
using Boo.Lang.Runtime;

[System.Serializable]
public class NoteObjectPools : MonoBehaviour{

	[System.NonSerialized]
	private static NoteObjectPools instance;
	
	[UnityEngine.HeaderAttribute("Notes")]
	public GameObject notePrefab;
	public GameObject notePrefabNoRigidBody;

	public GameObject notePrefab2DSpin;
	public GameObject notePrefab2DSpinNoRigidBody;
	public GameObject notePrefab2DSolid;
	public GameObject notePrefab2DSolidNoRigidBody;
	
	/// <summary>
	/// These serialized sizes are overwritten in SetupPools whenever the notes-on-screen level is
	/// Low, Medium or High.
	/// </summary>
	public int initNumNotes = 20;
	public int maxNumNotes = 40;
	
	[UnityEngine.HeaderAttribute("Holds")]
	public GameObject holdPrefab;
	public GameObject holdPrefabNoRigidBody;
	public GameObject holdPrefab2D;
	public GameObject holdPrefab2DNoRigidBody;
	
	public int initNumHolds = 20;
	public int maxNumHolds = 40;
	
	[UnityEngine.HeaderAttribute("Connectors")]
	public GameObject connectorPrefab;
	public GameObject connectorPrefab2D;
	
	public int initNumConnectors = 10;
	public int maxNumConnectors = 20;
	
	/// <summary>
	/// A new container object is created on every SetupPools call and becomes the parent of pooled
	/// objects.
	/// </summary>
	private Transform poolStorageContainer;

	private MemoryManagementTools.GameObjectPool<NoteDisplay> notePool;
	private MemoryManagementTools.GameObjectPool<NoteDisplay> holdPool;
	private MemoryManagementTools.GameObjectPool<NoteDisplay> connectorPool;

	public virtual void Awake(){
		instance = this;
	}
	
	public static void Setup(){
		if(instance != null){
			instance.SetupPools();
		}
	}
	
	public static void Cleanup(){
		if(instance != null){
			instance.CleanupPools();
		}
	}
	
	/// <summary>
	/// Returns null when there is no live instance; otherwise it returns whatever the note pool's
	/// New hands out.
	/// </summary>
	public static NoteDisplay GetNote(){
		if(instance != null){
			return instance.notePool.New();
		}
		return null;
	}
	
	public static NoteDisplay GetHold(){
		if(instance != null){
			return instance.holdPool.New();
		}
		return null;
	}
	
	public static NoteDisplay GetConnector(){
		if(instance != null){
			return instance.connectorPool.New();
		}
		return null;
	}
	
	public static bool ReturnNote(NoteDisplay note){
		if(instance != null){
			instance.notePool.Store(note);
			// Of the three return methods, only this one moves the returned object back under the
			// storage container.
			note.cachedTransform.SetParent(instance.poolStorageContainer);
			return true;
		}
		return false;
	}
	
	public static bool ReturnHold(NoteDisplay note){
		if(instance != null){
			instance.holdPool.Store(note);
			return true;
		}
		return false;
	}
	
	public static bool ReturnConnector(NoteDisplay note){
		if(instance != null){
			instance.connectorPool.Store(note);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Each pool is drained by calling New repeatedly, destroying the meshes and then the
	/// GameObject of each object taken out, and the loop stops when New returns null.
	/// </summary>
	public virtual void CleanupPools(){
		NoteDisplay temp = null;
		// A pool that SetupPools never built is skipped.
		if(!RuntimeServices.EqualityOperator(notePool, null)){
			temp = notePool.New();
			while(temp != null){
				temp.DestroyMeshes();
				Destroy(temp.gameObject);
				temp = notePool.New();
			}
		}
		if(!RuntimeServices.EqualityOperator(holdPool, null)){
			temp = holdPool.New();
			while(temp != null){
				temp.DestroyMeshes();
				Destroy(temp.gameObject);
				temp = holdPool.New();
			}
		}
		if(!RuntimeServices.EqualityOperator(connectorPool, null)){
			temp = connectorPool.New();
			while(temp != null){
				temp.DestroyMeshes();
				Destroy(temp.gameObject);
				temp = connectorPool.New();
			}
		}
	}
	
	public virtual void OnDestroy(){
		// Clears the static reference only when it points at this object.
		if(instance == this){
			instance = null;
		}
	}
	
	public virtual void SetupPools(){
		poolStorageContainer = new GameObject("NoteObjectPoolContainer").transform;
		// Each preset sets the initial and maximum sizes to the same value; for example, Medium
		// gives 50 notes, 40 holds and 60 connectors.
		NotesOnScreenLevel temp = GlobalVars.instance.maxNotesOnScreen;
		if(temp == NotesOnScreenLevel.Low){
			initNumNotes 		= 40;
			maxNumNotes 		= 40;
			
			initNumHolds 		= 30;
			maxNumHolds 		= 30;
			
			initNumConnectors 	= 45;
			maxNumConnectors 	= 45;	
		}
		else if(temp == NotesOnScreenLevel.Medium){
			initNumNotes 		= 50;
			maxNumNotes 		= 50;
			
			initNumHolds 		= 40;
			maxNumHolds 		= 40;
			
			initNumConnectors 	= 60;
			maxNumConnectors 	= 60;				
		}
		else if(temp == NotesOnScreenLevel.High){
			initNumNotes 		= 60;
			maxNumNotes 		= 60;
			
			initNumHolds 		= 50;
			maxNumHolds 		= 50;
			
			initNumConnectors 	= 120;
			maxNumConnectors 	= 120;	
		}
		// If either size is larger than the chart's note count, both are set to that count. For
		// example, with High (60) and a chart of 25 notes, both become 25, and a chart with no
		// notes gives a size of zero.
		if(initNumNotes > Notefield.noteInfo.Count || maxNumNotes > Notefield.noteInfo.Count){
			initNumNotes = Notefield.noteInfo.Count;
			maxNumNotes = Notefield.noteInfo.Count;
		}
		if(initNumHolds > Notefield.holdInfo.Count || maxNumHolds > Notefield.holdInfo.Count){
			initNumHolds = Notefield.holdInfo.Count;
			maxNumHolds = Notefield.holdInfo.Count;
		}
		if(initNumConnectors > Notefield.connectInfo.Count || maxNumConnectors > Notefield.connectInfo.Count){
			initNumConnectors = Notefield.connectInfo.Count;
			maxNumConnectors = Notefield.connectInfo.Count;
		}
		
		// In 3D, the physics setting chooses between the rigidbody and non-rigidbody prefabs for
		// notes and holds, while connectors always use connectorPrefab.
		if(!GlobalVars.instance.use2dNotes){
			notePool = new MemoryManagementTools.GameObjectPool<NoteDisplay>((GlobalVars.instance.notePhysics) ? notePrefab : notePrefabNoRigidBody,
				instance.poolStorageContainer, initNumNotes, maxNumNotes);			
			holdPool = new MemoryManagementTools.GameObjectPool<NoteDisplay>((GlobalVars.instance.notePhysics) ? holdPrefab : holdPrefabNoRigidBody,
				instance.poolStorageContainer, initNumHolds, maxNumHolds);		
			connectorPool = new MemoryManagementTools.GameObjectPool<NoteDisplay>(connectorPrefab,
				instance.poolStorageContainer, initNumConnectors, maxNumConnectors);
		}
		else{
			// In 2D, spinningNotes chooses the spin or solid note prefab, and the physics setting
			// alone chooses the hold prefab.
			if(GlobalVars.instance.notePhysics){
				notePool = new MemoryManagementTools.GameObjectPool<NoteDisplay>((GlobalVars.instance.spinningNotes) ? notePrefab2DSpin : notePrefab2DSolid,
					instance.poolStorageContainer, initNumNotes, maxNumNotes);		
				holdPool = new MemoryManagementTools.GameObjectPool<NoteDisplay>(holdPrefab2D,
					instance.poolStorageContainer, initNumHolds, maxNumHolds);				
			}
			else{
				notePool = new MemoryManagementTools.GameObjectPool<NoteDisplay>((GlobalVars.instance.spinningNotes) ? notePrefab2DSpinNoRigidBody : notePrefab2DSolidNoRigidBody,
					instance.poolStorageContainer, initNumNotes, maxNumNotes);	
				holdPool = new MemoryManagementTools.GameObjectPool<NoteDisplay>(holdPrefab2DNoRigidBody,
					instance.poolStorageContainer, initNumHolds, maxNumHolds);					
			}
			// 2D connectors use a single prefab whatever the physics and spin settings are.
			connectorPool = new MemoryManagementTools.GameObjectPool<NoteDisplay>(connectorPrefab2D,
				instance.poolStorageContainer, initNumConnectors, maxNumConnectors);
		}
	}
}
