/*
 * Plays the captain's Spine animations: a looping idle and, on each tap, the next of five attacks
 * in a fixed cycle on track 0. Taps recorded by AddTap are counted over the last half second to
 * set playback speed, and when that count drops to zero after a tap, Change queues idle again. A
 * separate slash skeleton starts on a tap and returns to its setup pose when its animation
 * completes. The "loro" and "barba" attachments are cleared whenever an animation starts or
 * completes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Spine.Unity;
using Spine;
using System.Collections.Generic;

public class CaptainAnimation : MonoBehaviour {

		/// <summary>
		/// attacking means an attack is playing, so attack 1 is queued instead of replacing it;
		/// changeToIdle means idle still needs queuing after the current burst; alreadyTapped keeps
		/// idle from being forced before the first tap.
		/// </summary>
		bool attacking;
		bool changeToIdle;
		bool alreadyTapped;

		/// <summary>
		/// Time.timeSinceLevelLoad stamps, pruned by CountTaps to the last half second.
		/// </summary>
		List<float> taps = new List<float>();
		public float tapsPerSecond;

		/// <summary>
		/// Next attack to play, from 1 to 5.
		/// </summary>
		int attackNumber;

		SkeletonAnimation skelAnim;

		public GameObject slashGO;
		SkeletonAnimation slashAnim;

		[SpineAnimation]
		public string a_idle;

		[SpineAnimation]
		public string a_attack_1;

		[SpineAnimation]
		public string a_attack_2;

		[SpineAnimation]
		public string a_attack_3;

		[SpineAnimation]
		public string a_attack_4;

		[SpineAnimation]
		public string a_attack_5;

		// Use this for initialization
		void Start () {
				attacking = false;
				changeToIdle = true;
				alreadyTapped = false;
				attackNumber = 1;
				skelAnim = GetComponent<SkeletonAnimation> ();
				slashAnim = slashGO.GetComponent<SkeletonAnimation> ();
				skelAnim.state.SetAnimation (0, a_idle, true);
				EliminateAttachments ();
				// Setup-pose resets restore slot attachments, so they are cleared again on every
				// start and completion.
				skelAnim.state.Start += AnimStarted;
				skelAnim.state.Complete += AnimCompleted;
				slashAnim.state.Complete += SetToSetupPose;
		}

		void AnimStarted (AnimationState state, int trackIndex)
		{
				EliminateAttachments ();
		}

		void AnimCompleted (AnimationState state, int trackIndex, int loopCount)
		{
				skelAnim.Reset ();
				skelAnim.skeleton.SetToSetupPose ();
				EliminateAttachments ();
		}

		void SetToSetupPose (AnimationState state, int trackIndex, int loopCount)
		{
				slashAnim.skeleton.SetToSetupPose ();
		}

		// Update is called once per frame
		void Update () {
			if(skelAnim.valid){
				CountTaps ();
				// Idle returns only when the window is empty and at least one tap has happened.
				if (tapsPerSecond == 0 && alreadyTapped) {
						attacking = false;
						Change ();
				}
			}
		}

		void Change (){
				// Each tap sets changeToIdle and this clears it, so idle is queued once per burst,
				// not every frame.
				if (changeToIdle) {
						slashAnim.state.ClearTracks ();
						slashAnim.skeleton.SetToSetupPose ();
						skelAnim.Reset ();
						EliminateAttachments ();
						// Queued after the current attack with a 0.3 delay, so the last attack is
						// not cut off.
						skelAnim.state.AddAnimation (0, a_idle, true, 0.3f);
						skelAnim.enabled = true;
						changeToIdle = false;
						attackNumber = 1;
				}
		}

		void CheckMobileInput ()
		{
				int touches = Input.touchCount;
				for (int i = 0; i < touches; i++) {
						// Touches over UI are ignored, and only a touch's first frame counts as a
						// tap.
						if (!EventSystem.current.IsPointerOverGameObject (Input.GetTouch (i).fingerId)) {
								if (Input.GetTouch (i).phase == TouchPhase.Began) {
										changeToIdle = true;
										alreadyTapped = true;
										if (slashAnim.state.GetCurrent (0) == null) {
												slashAnim.state.SetAnimation (0, "Idle", true);
										}
										if (attackNumber == 1) {
												if (!attacking) {
														// With no attack playing, attack 1 replaces idle at
														// once; mid-cycle it is queued like the others.
														skelAnim.state.SetAnimation (0, a_attack_1, false);
												} else {
														skelAnim.state.AddAnimation (0, a_attack_1, false, 0.01f);
												}
										} else if (attackNumber == 2) {
												skelAnim.state.AddAnimation (0, a_attack_2, false, 0);
										} else if (attackNumber == 3) {
												skelAnim.state.AddAnimation (0, a_attack_3, false, 0);
										} else if (attackNumber == 4) {
												skelAnim.state.AddAnimation (0, a_attack_4, false, 0);
										} else if (attackNumber == 5) {
												skelAnim.state.AddAnimation (0, a_attack_5, false, 0);
										}
										// attackNumber wraps to 1 after the fifth attack, so the
										// next tap plays the first again.
										if (attackNumber < 5)
												attackNumber++;
										else
												attackNumber = 1;
										attacking = true;
								}
						}
				}
		}

		void CheckInput(){
			// Same flow as the touch path, for a mouse click not over UI.
			if (Input.GetMouseButtonDown (0) && !EventSystem.current.IsPointerOverGameObject()) {
					changeToIdle = true;
					alreadyTapped = true;
					if (slashAnim.state.GetCurrent (0) == null) {
							slashAnim.state.SetAnimation (0, "Idle", true);
					}
					if (attackNumber == 1) {
							if (!attacking) {
									skelAnim.state.SetAnimation (0, a_attack_1, false);
							} else {
									skelAnim.state.AddAnimation (0, a_attack_1, false, 0.01f);
							}
					} else if (attackNumber == 2) {
							skelAnim.state.AddAnimation (0, a_attack_2, false, 0);
					} else if (attackNumber == 3) {
							skelAnim.state.AddAnimation (0, a_attack_3, false, 0);
					} else if (attackNumber == 4) {
							skelAnim.state.AddAnimation (0, a_attack_4, false, 0);
					} else if (attackNumber == 5) {
							skelAnim.state.AddAnimation (0, a_attack_5, false, 0);
					}
					if (attackNumber < 5)
							attackNumber++;
					else
							attackNumber = 1;
					attacking = true;
			}
		}

		public void ChangeAttackAnim ()
		{
				changeToIdle = true;
				alreadyTapped = true;
				if (attackNumber == 1) {
						if (!attacking) {
								skelAnim.state.SetAnimation (0, a_attack_1, false);
						} else {
								// Unlike the input paths, this does not start the slash skeleton.
								skelAnim.state.AddAnimation (0, a_attack_1, false, 0f);
						}
				} else if (attackNumber == 2) {
						skelAnim.state.AddAnimation (0, a_attack_2, false, 0);
				} else if (attackNumber == 3) {
						skelAnim.state.AddAnimation (0, a_attack_3, false, 0);
				} else if (attackNumber == 4) {
						skelAnim.state.AddAnimation (0, a_attack_4, false, 0);
				} else if (attackNumber == 5) {
						skelAnim.state.AddAnimation (0, a_attack_5, false, 0);
				}
				if (attackNumber < 5)
						attackNumber++;
				else
						attackNumber = 1;
				attacking = true;
		}

		public void AddTap(){
				taps.Add (Time.timeSinceLevelLoad);
		}

		private void CountTaps(){
				// Eliminate taps older than half a second
				for(int i = 0; i < taps.Count; ++i){
						// Stepping i back after RemoveAt keeps the next entry from being skipped.
						if(taps[i] <= Time.timeSinceLevelLoad - 0.50f){
								taps.RemoveAt(i);
								--i;
						}
				}

				// Half-second counts are doubled into a per-second rate: 4 recent taps give 8, so
				// timeScale becomes 1.6. At 50 or more no branch matches and the previous speed
				// stays.
				tapsPerSecond = taps.Count * 2;
				if (tapsPerSecond < 6f) {
						skelAnim.timeScale = 1;
				} else if (tapsPerSecond < 12f){
						skelAnim.timeScale = 1.6f;
				} else if (tapsPerSecond < 20f){
						skelAnim.timeScale = 2.3f;
				} else if (tapsPerSecond < 30f){
						skelAnim.timeScale = 3;
				} else if (tapsPerSecond < 40f){
						skelAnim.timeScale = 3.5f;
				} else if (tapsPerSecond < 50f){
						skelAnim.timeScale = 4.5f;
				}
		}

		private void EliminateAttachments(){
				skelAnim.skeleton.SetAttachment ("loro",null);
				skelAnim.skeleton.SetAttachment("barba",null);
		}

    public void OnDestroy() {
    // Removes the handlers added in Start.
    skelAnim.state.Start -= AnimStarted;
    skelAnim.state.Complete -= AnimCompleted;
    slashAnim.state.Complete -= SetToSetupPose;
    }
}
