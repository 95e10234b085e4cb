/*
 * Runs the in-battle options screen: three volume sliders and two on/off pairs, one for battle
 * effects and one for background effects. The sliders start from EnviromentOption, and every
 * OnUpdate pushes their values to SoundManager so changes are heard at once. Only the back button
 * writes the volumes to PlayerPrefs. Each effect button writes "true" or "false" to its own
 * PlayerPrefs key as soon as it is clicked.
 */
using UnityEngine;
using UIScripts;
using Utility;
using Models;

namespace C
{
public class QuestBattleOptionController : drataLorBehaviour
{
    public UnityEngine.GameObject BackBtn;
    public UnityEngine.GameObject BGMSlider;
    public UnityEngine.GameObject SESlider;
    public UnityEngine.GameObject VoiceSlider;
    public UnityEngine.GameObject BattleEffectOn;
    public UnityEngine.GameObject BattleEffectOff;
    public UnityEngine.GameObject BackEffectOn;
    public UnityEngine.GameObject BackEffectOff;
	
	public QuestBattleOptionController () {}
	public override void AfterInit()
	{
		this.SetButtonEvent(this.BackBtn, "OnClick", base.gameObject, "onClickBtnBack", true);
		this.SetButtonEvent(this.BattleEffectOn, "OnClick", base.gameObject, "SetBattleEffectOn", true);
		this.SetButtonEvent(this.BattleEffectOff, "OnClick", base.gameObject, "SetBattleEffectOff", true);
		this.SetButtonEvent(this.BackEffectOn, "OnClick", base.gameObject, "SetBackEffectOn", true);
		this.SetButtonEvent(this.BackEffectOff, "OnClick", base.gameObject, "SetBackEffectOff", true);
		
		// A key that has never been saved reads as EnviromentOption's default volume until
		// the player saves settings once.
		this.BGMSlider.GetComponent<UISlider>().sliderValue = EnviromentOption.GetInstance().BGMVolume;
		this.SESlider.GetComponent<UISlider>().sliderValue = EnviromentOption.GetInstance().SEVolume;
		this.VoiceSlider.GetComponent<UISlider>().sliderValue = EnviromentOption.GetInstance().VoiceVolume;
		
	}
	
	public void Awake()
	{
		// Each pair reads its own PlayerPrefs key to decide which of its two buttons starts
		// checked.
		this.SetEffectBtns("BattleEffectKey",BattleEffectOn, BattleEffectOff);
		this.SetEffectBtns("BackEffectKey", BackEffectOn, BackEffectOff);
	}
	
	public override void OnUpdate()
	{
		UISlider BGMslider = this.BGMSlider.GetComponent<UISlider>();
		float bgmValue = BGMslider.sliderValue;
		UISlider SEslider = this.SESlider.GetComponent<UISlider>();
		float seValue = SEslider.sliderValue;
		UISlider Voiceslider = this.VoiceSlider.GetComponent<UISlider>();
		float voiceValue = Voiceslider.sliderValue;
		
		// Called on every update, so the volume follows the slider while it is dragged, even
		// before anything is saved.
		SoundManager.Instance.ChangeSoundVolume(bgmValue,seValue, voiceValue);
	}
	
	public void SetEffectBtns(string key, UnityEngine.GameObject on, UnityEngine.GameObject off)
	{
		// Any stored value other than "true", including no stored value, checks the off button.
		if(PlayerPrefs.GetString(key) == "true")
		{
			on.GetComponent<UICheckbox>().startsChecked=true;
		}
		else
		{
			off.GetComponent<UICheckbox>().startsChecked=true;
		}
	}
	
	private void onClickBtnBack()
	{
		SaveEnvironmentPrefs();
	}
	
	
	/// <summary>
	/// Leaving through the back button is the only path that saves the volumes; the effect toggles
	/// were already saved when clicked.
	/// </summary>
	private void SaveEnvironmentPrefs()
	{
		float bgmValue = this.BGMSlider.GetComponent<UISlider>().sliderValue;
		float seValue  = this.SESlider.GetComponent<UISlider>().sliderValue;
		float voiceValue = this.VoiceSlider.GetComponent<UISlider>().sliderValue;
		
		// Volumes are stored as floats under their own keys, separate from BattleEffectKey and
		// BackEffectKey, which hold the strings "true" or "false".
		PlayerPrefs.SetFloat("BGM", bgmValue);
		PlayerPrefs.SetFloat("SE", seValue);
		PlayerPrefs.SetFloat("Voice", voiceValue);
	}
	
	
	public void SetBattleEffectOn()
	{
		PlayerPrefs.SetString("BattleEffectKey","true");
	}
	
	public void SetBattleEffectOff()
	{
		PlayerPrefs.SetString("BattleEffectKey","false");
	}
	
	public void SetBackEffectOn()
	{
		PlayerPrefs.SetString("BackEffectKey","true");
	}
	
	public void SetBackEffectOff()
	{
		PlayerPrefs.SetString("BackEffectKey","false");
	}
	
	
}
}
