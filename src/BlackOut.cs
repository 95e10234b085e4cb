/*
 * Drives a full-screen overlay that fades in during a request and fades out afterwards, optionally
 * showing a spinner or a random tip with a flickable mascot. Each public StartNowLoading entry
 * point activates the object, pulls it to local z -1300 and fades alpha to 1 over 0.2 s, and
 * iTween's oncomplete then calls ShowConnect or ShowTips by name. EndNowLoading hides tips and
 * spinner and fades to 0, and PositionReset then moves the overlay back and deactivates it. On the
 * tips path, press and release messages on the mascot reach TouchStart and TouchRemove, which
 * fling it; checkMascotPos and resetMascotPos stop it and put it back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Utility;
using Models;

public class BlackOut : C.drataLorBehaviour {

    /// <summary>
    /// Cached by Instance on first successful lookup.
    /// </summary>
    protected static BlackOut instance;
	public GameObject ConnectAnimation;
	public GameObject Tips;
	public GameObject TipsText;
    public GameObject Overlay;
	/// <summary>
	/// Both positions are in world space; their distance and angle decide whether a release becomes
	/// a flick and which way it goes.
	/// </summary>
	private Vector3 touchPosition;
	private Vector3 touchRemovePosition;

	/// <summary>
	/// Set by countStart from real time, so the flick timing ignores Time.timeScale.
	/// </summary>
	float startTime;
	float checkTime;

	/// <summary>
	/// Tip keys kept between StartNowLoading("showTips") and the later argument-less ShowTips
	/// callback.
	/// </summary>
	List<string> paramsList = new List<string>();


	public static BlackOut Instance 
	{
		get
		{
			if(instance == null)
			{
                // A null result is only logged, so the next access retries the lookup.
                instance = Overlayer.Instance.BlackOut.GetComponent<BlackOut>();
                if (instance == null)
                {
                    Logger.LogError("BlackOut Instance Error");
                }
			}
			return instance;
		}
	}
    
	/// <summary>
	/// Stays true through the fade-out, because the object is deactivated only in PositionReset
	/// after the tween ends.
	/// </summary>
	public bool IsActive{get{return this.gameObject.activeSelf;}}

	//通信中ブラックアウト(インディケータなし)
	public void StartNowLoading(){
		Logger.Log("StartNowLoading");
		this.gameObject.SetActive(true);
		StartNowLoading("default");
	}

	//通信中ブラックアウト(インディケータあり)
	public void StartNowLoadingWithIcon(){
		Logger.Log("StartNowLoadingWithIcon");
		this.gameObject.SetActive(true);
		StartNowLoading("showIcon");
	}

	//通信中ブラックアウト(Tipsあり)
	public void StartNowLoadingWithTips(){
		StartNowLoadingWithTips(new List<string>());
	}

	//通信中ブラックアウト(keyとかで出す敵Tipsだけだすよー)
	public void StartNowLoadingWithTips(List<string> paramsList){
		Logger.Log("StartNowLoadingWithTips");
		this.gameObject.SetActive(true);
		StartNowLoading("showTips",paramsList);
	}

	/// <summary>
	/// Unlike the parameterless entry points, this overload does not activate the game object
	/// itself.
	/// </summary>
	public void StartNowLoading(string type)
	{
		StartNowLoading(type , new List<string>());
	}

	public void StartNowLoading(string type , List<string> paramsList)
	{
        Singleton<G>.Instance.Storage.Set("marqueeDelay", true);

		//いろいろはじめに座標をセットしとく
		PositionSet();

		if(type == "showIcon")
		{
			// When the 0.2 s fade to full alpha ends, iTween calls ShowConnect on this object by
			// name.
			iTween.FadeTo(this.gameObject,iTween.Hash("alpha",1,"time",0.2f,"oncompletetarget",this.gameObject,"oncomplete","ShowConnect"));
		}
		else if(type == "showTips")
		{
			// Stored because ShowTips is reached later through the tween callback and gets no
			// arguments.
			this.paramsList = paramsList;
			iTween.FadeTo(this.gameObject,iTween.Hash("alpha",1,"time",0.2f,"oncompletetarget",this.gameObject,"oncomplete","ShowTips"));
		}
		else
		{
			// Any other type string only fades in, with no callback.
			iTween.FadeTo(this.gameObject,iTween.Hash("alpha",1,"time",0.2f,"oncompletetarget",this.gameObject));
		}
	}
	//Tips(keys)
	public void ShowTips()
	{
		// The spinner is turned on together with the tip.
		ConnectAnimation.SetActive(true);

		//paramsList(keys)が渡されてたら、keyからだして、なかったら全部から出す。
		Models.TipsStructure tips = TipsStructure.GetRandomOne(paramsList);
		if(Tips.transform.FindChild("Popup/Mascot") != null)
		{
			flipMascot(this.Tips.transform.FindChild("Popup/Mascot").gameObject,this.gameObject);
        }
		if(TipsText != null)
		{
            // The body gets the NGUI colour prefix [ffcccc].
            TipsText.GetComponent<UILabel>().text = "[ffcccc]" + tips.Body;
        }
		if(Tips != null)
		{
			Tips.SetActive(true);
		}
	}

	//Tipsけーす
	public void CloseTips()
	{
		if(Tips != null)
		{
			Tips.SetActive(false);
		}
	}

	//インディケータ
	public void ShowConnect()
	{
		// The tween callback reaches this overload; the list overload it calls only turns on the
		// spinner.
		ShowConnect(new List<string>());
	}

	public void ShowConnect(List<string> paramsList)
	{
		ConnectAnimation.SetActive(true);
	}

	//通信終わったのでブラックアウト終了
	public void EndNowLoading(){

		Logger.Log("EndNowLoading");

		BlackOutTween();
	}

	/// <summary>
	/// Tips and spinner are hidden at once, before the 0.2 s fade to alpha 0; PositionReset runs
	/// when that fade completes.
	/// </summary>
	public void BlackOutTween()
	{
		Logger.Log("BlackOutTween!!");

		//アニメーション後にPositionを再セットしておく
		CloseTips();
		ConnectAnimation.SetActive(false);
		iTween.FadeTo(this.gameObject,iTween.Hash("alpha",0,"time",0.2f,"oncompletetarget",this.gameObject,"oncomplete","PositionReset"));
	}

	//初期化系
	public void PositionSet()
	{
		// Kept at local z -1300 while loading; PositionReset restores z 100.
		this.transform.localPosition = new Vector3(0.0f,0.0f,-1300.0f);
	}

	public void PositionReset()
	{
		this.transform.localPosition = new Vector3(0.0f,0.0f,100.0f);
		ConnectAnimation.SetActive(false);
		if(Tips != null)
		{
			Tips.SetActive(false);
		}
		// Deactivation comes last so the fade-out can finish before the object is switched off.
		this.gameObject.SetActive(false);
	}

	private void countStart(){
		startTime = checkTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// True when no more than the given seconds have passed since countStart; for example, a press
	/// at 10.00 and a release at 10.15 with a limit of 0.2 give 0.2 &gt;= 0.15, which is true.
	/// </summary>
	private bool countEnd(float checkTime){
		if( checkTime >= Time.realtimeSinceStartup - startTime ){
			return true;
		}else{
			return false;	
		}
	}

	// フリック処理開始
	public void flipMascot(GameObject mascot,GameObject tgt){
		// UI操作設定(何回も追加しなくなったので戻すの不要)
		if(mascot.GetComponent<UIButtonMessage>() == null)
		{
			// マウスDownからの距離が一定量で離したらフリック終了
			UIButtonMessage umsgPress = mascot.AddComponent<UIButtonMessage>();
			// Press and release messages go to tgt, which must have methods named TouchStart and
			// TouchRemove.
			umsgPress.target = tgt; 
			umsgPress.functionName = "TouchStart";
			umsgPress.trigger = UIButtonMessage.Trigger.OnPress; 
			UIButtonMessage umsgRelease = mascot.AddComponent<UIButtonMessage>();
			umsgRelease.target = tgt;
			umsgRelease.functionName = "TouchRemove";
			umsgRelease.trigger = UIButtonMessage.Trigger.OnRelease;
		}
		// トゥイーン停止
		// モーション戻し
		ResetMascotMoveSetting(mascot);
	}

	public void TouchStart(){
		Vector3 worldPoint = Input.mousePosition;
		// The mouse position is converted through Camera.main into world space to match
		// touchRemovePosition.
		touchPosition =  Camera.main.ScreenToWorldPoint(worldPoint);
		countStart();
	}
	/// <summary>
	/// go is the mascot the release message came from, and its local position is the origin of the
	/// flick.
	/// </summary>
	public void TouchRemove(GameObject go){
		Vector3 worldPoint = Input.mousePosition;
		touchRemovePosition =  Camera.main.ScreenToWorldPoint(worldPoint);
		float dist = Vector3.Distance(touchPosition, touchRemovePosition);

		// 距離が一定量以上、時間が一定量以下なら、フリック開始
		if( dist > 0.02f && countEnd(0.2f))
		{

			// pの座標からqの座標への角度θを求める
			float q = (float)Math.Atan2( touchRemovePosition.y-touchPosition.y , touchRemovePosition.x-touchPosition.x );
			// 飛ばす方向のベクトルを作成 
			worldPoint = new Vector3(580 * (float)Math.Cos(q), 580 * (float)Math.Sin(q), -2) + go.transform.localPosition;

			//動きのコンポーネント止める
			TweenPosition tp =  go.GetComponent<TweenPosition>();
			// The idle TweenPosition is stopped so it does not move the mascot while iTween does.
			if(tp != null){
				tp.enabled = false;
				tp.Reset();
			}

			// 物理演算
			Hashtable param = new Hashtable();
			// The name lets checkMascotPos and ResetMascotMoveSetting stop this exact tween.
			param.Add("name", "flipMascot");
			param.Add("islocal", true);
			param.Add("position", worldPoint); // 移動方向
			// A longer drag gives a faster flight; for example, dist 0.05 gives speed 50.
			param.Add("speed", 1000 * dist); // 距離で変化させる
			// checkMascotPos runs on every tween update and resetMascotPos runs at the end, both
			// receiving the mascot.
			param.Add("onupdate", "checkMascotPos");
			param.Add("onupdatetarget",this.gameObject);
			param.Add("onupdateparams",go);
			param.Add("oncomplete", "resetMascotPos");
			param.Add("oncompletetarget", this.gameObject);
			param.Add("oncompleteparams",go);
			iTween.MoveTo(go , param);

			//画像くるくる
			Transform nanimoTr = go.transform.FindChild("char");
			if(nanimoTr != null){
				// The char child spins during the flight; resetMascotPos turns the spin off again.
				nanimoTr.GetComponent<NcRotation>().enabled = true;
			}

		}
	}

	// 端へ近づくと強制終了
	// もしくは壁に当たると跳ね返り
	public void checkMascotPos(GameObject go)
	{
		Transform nanimoTr = go.transform.FindChild("char");
		if(nanimoTr != null){
			Vector3 gPos = go.transform.localPosition;
			Vector3 tPos = nanimoTr.localPosition;
			float rate = 165;
			
			// The bounds test uses the mascot position plus its char child's offset.
			gPos += tPos;

			// With the 165 margin, the flight stops once the point passes ±160 on x or ±240 on y;
			// for example, x = 330 gives 330 - 165 = 165 > 160.
			if ( gPos.x - rate > 160  || gPos.x + rate < -160  ||
				 gPos.y - rate > 240  || gPos.y + rate < -240){

				// 壁に近すぎたら、強制終了
				// 停止かけて、座標を戻す
				iTween.StopByName(go,"flipMascot");
				// Stops the named tween first, so the oncomplete reset does not follow a move that
				// is still running.
				resetMascotPos(go);
			}
		}
	}

	// 移動停止させて、キセキのポジションへ戻す
	private void ResetMascotMoveSetting(GameObject go){
		// 移動中なら止めて マスコットの座標を戻す(暴走しないはず)
		iTween alreadyIt = go.GetComponent<iTween>();
		// The named tween is stopped only when an iTween component is present.
		if(alreadyIt != null){
			iTween.StopByName(go,"flipMascot");
		}
		TweenPosition tp =  go.GetComponent<TweenPosition>();
		if(tp != null){
			tp.enabled = false;
			tp.Reset();
		}
		// resetMascotPos enables the TweenPosition again, so the idle motion restarts from its
		// reset state.
		resetMascotPos(go);
	}

	public void resetMascotPos(GameObject go){
		// モーション戻し(方向)
		Transform nanimoTr = go.transform.FindChild("char");
		if(nanimoTr != null){
			nanimoTr.GetComponent<NcRotation>().enabled = false; 
			nanimoTr.localRotation = new Quaternion(0,0,0,0);
		}

		// マスコット座標戻し(座標)
		go.transform.localPosition = new Vector3(0,0,0);
		TweenPosition tp =  go.GetComponent<TweenPosition>();
		if(tp != null){
			// Re-enabling resumes the idle movement that TouchRemove stopped.
			tp.enabled = true;
		}
	}
}
