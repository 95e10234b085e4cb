/*
 * Slides a row of icons sideways in response to a horizontal swipe or a direct call. A move tweens
 * every icon by movePositionX with a 0.1 s stagger, waits 0.8 s, places each icon on the opposite
 * side of its start and tweens it back, which gives a wrap-around slide. For example, with
 * movePositionX 200 an icon at 0 goes to -200, is placed at 200 and returns to 0. The moveActive
 * flag blocks new moves until 0.6 s after the return tweens begin. Start positions are recorded
 * once in AfterInit, which must run before any move.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Utility;
using Server = Utility.Server;
using Models;

namespace C
{
    public class GachaIndexIconController:drataLorSceneBehaviour
	{
		public List<GameObject> icons; 
		private const float MOVING_TIME = 0.3f;
		private const int ANGLE = 90;
		public int movePositionX;
		private int maxIconCnt;
		private bool moveActive;
		private bool directionLeft;
		private bool directionRight;
		private Vector3 touchPosition;
		private Vector3 touchRemovePosition;
		private float[] iconInitPositionX;

		public override void AfterInit()
		{
			// Holds the last valid index, so every loop below runs from 0 to icons.Count - 1
			// inclusive.
			maxIconCnt = icons.Count-1;
			iconInitPosition();
		}

		public void TouchStart(){
			Vector3 wp = Input.mousePosition;
			touchPosition = Camera.main.ScreenToWorldPoint(wp);
			Logger.Log(touchPosition);
		}

		public void TouchRemove(){
			
			Vector3 wp = Input.mousePosition;
			touchRemovePosition = Camera.main.ScreenToWorldPoint(wp);
			
			// The swipe needs more than 0.2 world units of travel: a touch at x 1.0 released at
			// 0.7 moves, while a release at 0.9 does nothing; the two checks cannot both pass.
			if(touchPosition.x-0.2f > touchRemovePosition.x){
				IconMoveRight();
			}
			
			if(touchPosition.x+0.2f < touchRemovePosition.x){
				IconMoveLeft();
			}
			
		}

		private void iconInitPosition(){
			// The array has at least 5 slots, but only the first icons.Count are filled.
			iconInitPositionX = new float[Mathf.Max(5, icons.Count)];
			for (int i=0; i<=maxIconCnt;i++){
				iconInitPositionX[i] = icons[i].transform.localPosition.x;
			}
		}

		public void IconMoveRight(){
			if(!moveActive){
				
				moveActive = true;
				// The flag names the direction of the return leg, which iconSetInit reads to
				// choose the matching return order.
				directionLeft = true;
				
				float delayTime = 0f;
				SoundManager.Instance.PlaySE("SE012");
				for (int i=0; i <= maxIconCnt; i++){
					iconMoveTween(i,delayTime,-(movePositionX));
					delayTime = delayTime+0.1f;
				}
				
				// The coroutine is started by name, so iconSetInit must keep that name.
				StartCoroutine("iconSetInit",movePositionX);
			}
		}

		public void IconMoveLeft(){
			if(!moveActive){
				
				moveActive = true;
				directionRight = true;
				float delayTime = 0f;

				SoundManager.Instance.PlaySE("SE012");
				// Iterating from the last icon makes the stagger start at the other end of the
				// row.
				for (int i=maxIconCnt; i >= 0; i--){
					iconMoveTween(i,delayTime,movePositionX);
					delayTime = delayTime+0.1f;
				}
				
				StartCoroutine("iconSetInit",-(movePositionX));
			}
		}

		private void iconMoveTween(int i, float delayTime, int px){
			iTween.MoveTo(icons[i].gameObject, iTween.Hash("x",(icons[i].transform.localPosition.x+px),"delay",delayTime,"islocal",true,"easetype",iTween.EaseType.easeOutQuint,"time",MOVING_TIME));
		}

		private IEnumerator iconSetInit(float px){
			// The wait covers the outward tweens: with 5 icons the last one starts at 0.4 s and
			// ends at 0.7 s.
			yield return new WaitForSeconds(0.8f);
			
			for (int i=0; i <= maxIconCnt; i++){
				icons[i].transform.localPosition = new Vector3(iconInitPositionX[i]+px, icons[i].transform.localPosition.y, 0);
			}
			
			if(directionLeft){
				cardSetMoveLeft();
			}	
			
			if(directionRight){
				cardSetMoveRight();
			}
		}

		private void cardSetMoveLeft(){
			float delayTime = 0f;
			for (int i=0; i <= maxIconCnt; i++){
				cardSetTween(i,delayTime);
				delayTime = delayTime+0.1f;
			}
			
			StartCoroutine("iconSetEnd");
		}
		
		private void cardSetMoveRight(){
			float delayTime = 0f;
			for (int i=maxIconCnt; i >= 0; i--){
				cardSetTween(i,delayTime);
				delayTime = delayTime+0.1f;
			}
			
			StartCoroutine("iconSetEnd");
		}

		private void cardSetTween(int i, float delayTime){
			iTween.MoveTo(icons[i].gameObject, iTween.Hash("x",iconInitPositionX[i],"delay",delayTime,"islocal",true,"easetype",iTween.EaseType.easeOutCirc,"time",MOVING_TIME));
		}

		/// <summary>
		/// Clears the lock and both direction flags so the next swipe can start.
		/// </summary>
		private IEnumerator iconSetEnd(){
			yield return new WaitForSeconds(0.6f);
			moveActive = false;
			directionLeft = false;
			directionRight = false;
		}

	}
}
