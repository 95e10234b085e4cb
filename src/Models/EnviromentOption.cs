/*
 * Keeps user settings in Unity PlayerPrefs through one lazily created shared instance: guide
 * character, BGM, SE and voice volume, and two effect toggles. Each getter returns the stored
 * value when its key exists and otherwise the matching public default field. Each setter writes
 * the key at once, so a read after a set sees the new value.
 */
using UnityEngine; // for PlayerPrefs

namespace Models
{
public class EnviromentOption {

    public string DefaultGuideCharacterId = "rine";
    public float BGMVolumeDefault = 1f;
    public float SEVolumenDefault = 1f;
    public float VoiceVolumenDefault = 1f;
    public bool BattleEffectActiveDefault = true;
    public bool BackEffectActiveDefault = true;

    /// <summary>
    /// Shared instance, created on the first GetInstance call. The default fields live on it, so
    /// changing a default there changes what every getter falls back to.
    /// </summary>
    static EnviromentOption item;

    public static EnviromentOption GetInstance() {
        if(item == null) {
            item = new EnviromentOption();
        }
        return item;
    }

	public string GuideCharacterId {
		get {
            if(false == PlayerPrefs.HasKey("GuideChara")) {
                return this.DefaultGuideCharacterId;
            }
			return PlayerPrefs.GetString("GuideChara");
        }
		set {
			PlayerPrefs.SetString("GuideChara", value);
        }
	}

	public float BGMVolume {
		get {
            if(false == PlayerPrefs.HasKey("BGM")) {
                return this.BGMVolumeDefault;
            }
			return PlayerPrefs.GetFloat("BGM");
        }
		set {
			PlayerPrefs.SetFloat("BGM", value);
        }
	}

	public float SEVolume {
		get {
            if(false == PlayerPrefs.HasKey("SE")) {
                return this.SEVolumenDefault;
            }
			return PlayerPrefs.GetFloat("SE");
        }
		set {
			PlayerPrefs.SetFloat("SE", value);
        }
	}

	public float VoiceVolume {
		get {
            if(false == PlayerPrefs.HasKey("Voice")) {
                return this.VoiceVolumenDefault;
            }
			return PlayerPrefs.GetFloat("Voice");
        }
		set {
			PlayerPrefs.SetFloat("Voice", value);
        }
	}

	/// <summary>
	/// Stored as the strings true and false. Any other stored string reads as false, and an absent
	/// key falls back to the default.
	/// </summary>
	public bool BattleEffectActive {
		get {
            if(false == PlayerPrefs.HasKey("BattleEffectKey")) {
                return this.BattleEffectActiveDefault;
            }
			return ("true" == PlayerPrefs.GetString("BattleEffectKey"));
        }
		set {
            if(value == true) {
                PlayerPrefs.SetString("BattleEffectKey", "true");
            } else {
                PlayerPrefs.SetString("BattleEffectKey", "false");
            }
        }
	}

	/// <summary>
	/// Uses the same string encoding and fallback as BattleEffectActive, under its own key.
	/// </summary>
	public bool BackEffectActive {
		get {
            if(false == PlayerPrefs.HasKey("BackEffectKey")) {
                return this.BackEffectActiveDefault;
            }
			return ("true" == PlayerPrefs.GetString("BackEffectKey"));
        }
		set {
            if(value == true) {
                PlayerPrefs.SetString("BackEffectKey", "true");
            } else {
                PlayerPrefs.SetString("BackEffectKey", "false");
            }
        }
	}
}
}
