using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

[System.Serializable]
public class InputDragSongs : MonoBehaviour {

	public static bool draggingSongwheel;
	private Vector2 pointerOffset;
	private RectTransform panelRectTransform;

	public static bool usingDrag = true;
	private UnityEngine.UI.Image imageCom;

	public static float DRAG_FACTOR = 13.85f;
	public static float MAX_DRAG_VELOCITY = 2.0f;
	public static float DRAG_VELOCITY_FACTOR = 0.1f;
	public static float WHEEL_SLOW_FACTOR = 0.8f;
	public static float WHEEL_SLOW_THRESHHOLD = 0.1f;

	private float[] dragDistances = new float[2];
	private float dragDistance;
	private float dragVelocity;
	private float wheelDistance;
	private float effectiveDragDistance;

	public static InputDragSongs instance;

	private Transform targetTransform;


	public virtual void Awake(){

		instance = this;
		panelRectTransform = transform as RectTransform;
	}
	public virtual void OnDestroy () {
		// Clear the static only if it still points here, so a newer instance set in Awake is kept.
		if(instance == this) instance = null;
	}


	public virtual void PassControlToScroll(PointerEventData data, GameObject scrollObject){
		// Later drag events go to scrollObject instead of this wheel.
		data.pointerDrag = scrollObject;
		BaseEventData nextData = data;
		ExecuteEvents.Execute (scrollObject, nextData, ExecuteEvents.beginDragHandler);
	}

	public virtual void OnBeginDrag(BaseEventData data) {  // drag started
		PointerEventData eventData = data as PointerEventData;
		
		if(panelRectTransform == null || SongSelect.instance.controlLock)
			return;
		
		RectTransformUtility.ScreenPointToLocalPointInRectangle(
			panelRectTransform, eventData.position, eventData.pressEventCamera, out pointerOffset);

		draggingSongwheel = true;
	
		dragVelocity=0;
		dragDistance=0;
		wheelDistance=0;

		for(int i=0; i<dragDistances.Length; i++)
			dragDistances[i]=0;
		dragDistances[0] = pointerOffset.y/DRAG_FACTOR;
	}

	public virtual void OnEndDrag(BaseEventData data) { // drag ended
		PointerEventData eventData = data as PointerEventData;		

		if(SongSelect.instance.controlLock){
			StopWheel(data);
			return;
		}

		dragDistance -= wheelDistance;
		wheelDistance=0;

		//calculate drag velocity based on the last two dragDistances
		dragVelocity = (dragDistances[0]-dragDistances[1])/4.0f;
		// With samples 8 apart, (8/4)*0.1 gives a velocity of 0.2. The result is then capped at
		// ±2.
		dragVelocity *= DRAG_VELOCITY_FACTOR;
		dragVelocity = Mathf.Clamp(dragVelocity, -MAX_DRAG_VELOCITY, MAX_DRAG_VELOCITY);	
	
		SettleWheel(data);
	
	}	
	
	public virtual void OnDrag(BaseEventData data) { 		//called continuously
		PointerEventData eventData = data as PointerEventData;
		
		if(panelRectTransform == null || SongSelect.instance.controlLock)
			return;
		
		Vector2 pointerPosition;

		if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
			panelRectTransform, eventData.position, eventData.pressEventCamera, out pointerPosition)) {
			dragDistance = (pointerPosition.y-pointerOffset.y)/DRAG_FACTOR;
			SpinWheel();

			dragDistances[1]=dragDistances[0];
			dragDistances[0]=dragDistance;

		}
		//do not revert to attract banner, nor time out start from a very small time after drag
		SongSelect.instance.attractTimeElapsed=0;
		GlobalVars.attractWaitElapsed = 0;
	}
	
	public virtual void SpinWheel(){

			//figure how far the effective drag distance is, given the amount of wheel spinning that's already been applied
			effectiveDragDistance = dragDistance - wheelDistance;
			
			//getting the selected object's transform, based on state
			if(GlobalVars.playerstate == state.songselect) {
				if(SongSelect.instance.selectedSong != null)
					targetTransform = SongSelect.instance.selectedSong;
			}
			else if(GlobalVars.playerstate == state.difficultyselect) {
				if(SongSelect.instance.selectedDifficulty != null)
					targetTransform = SongSelect.instance.selectedDifficulty.transform;
			}
			
			//rotate wheel down
			if(effectiveDragDistance <= -SongSelect.instance.bannerSpace/2){
				//negative drag -> positive time passing
				SongSelect.instance.SwitchSong(true); 
				// Subtracting a whole banner leaves the remainder centred near zero, so the wheel
				// cannot step back at once. With bannerSpace 100, a drag of -60 steps once and the
				// effective distance becomes +40, under the 50 needed to step up.
				wheelDistance += -SongSelect.instance.bannerSpace;

				if(GlobalVars.playerstate == state.netlobby)
					SongSelect.instance.SwitchMultiItemSelection(-1);
			}
			
			//rotate wheel up
			else if(effectiveDragDistance >= SongSelect.instance.bannerSpace/2){
				SongSelect.instance.SwitchSong(false);
				wheelDistance += SongSelect.instance.bannerSpace;	

				if(GlobalVars.playerstate == state.netlobby)
					SongSelect.instance.SwitchMultiItemSelection(1);
			}
	}

	
	public virtual void SettleWheel(BaseEventData data){	
		if(dragVelocity > WHEEL_SLOW_THRESHHOLD || dragVelocity < -WHEEL_SLOW_THRESHHOLD){	// if wheel stil spinning
	
			// Velocity shrinks to 0.8 times its value each tick. A release at the 2.0 cap coasts
			// 14 ticks before dropping under 0.1.
			dragVelocity *= WHEEL_SLOW_FACTOR;	//decrease by x due to friction
			dragDistance += dragVelocity;		//add it to the dragDistance
			SpinWheel();						//and spin the wheel accordingly
			
			// Each pass schedules the next one until the velocity falls under the threshold.
			StartCoroutine(ContinueSettle(data));
		}
		
		else //velocity too slow, stop asap
			StopWheel(data);

	}
	
	public virtual IEnumerator ContinueSettle(BaseEventData data){

		yield return new WaitForSeconds(1.0f/60); //one frame (60fps)
		SettleWheel(data);
	}
	
	public virtual void StopWheel(BaseEventData data){
		StopWheel();
	}
	
	public virtual void StopWheel(){
		dragVelocity = 0;
		// The flag stays true through coasting and only clears here.
		draggingSongwheel = false;
	}
}
