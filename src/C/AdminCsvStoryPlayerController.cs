/*
 * Plays a story script read from a CSV text asset in the CsvStory folder, named by DebugCsvScript,
 * so a story can be run in the editor. The CSVParser on the same object calls OnReadLine once per
 * row, and each row becomes a StoryScriptStructure added to scripts in read order. Update polls
 * the parser's finish flag. When the flag is set, it adds a StoryScriptCsvPlayer, gives it the
 * inspector references and plays the collected scripts.
 */
using System.Collections.Generic;
using UnityEngine;

using C;
using Utility;

namespace C
{
	public class AdminCsvStoryPlayerController : drataLorSceneBehaviour
	{
		// エミュレーターなしデバッグ用
		public string DebugCsvScript = string.Empty;
		/// <summary>
		/// Must be on the same GameObject, since Start fetches it with GetComponent.
		/// </summary>
		private CSVParser csvParser;
		private List<Models.StoryScriptStructure> scripts = new List<Models.StoryScriptStructure>();
		private StoryBaseCsvPlayer storyScript;

		// インスペクタ設定項目

		public GameObject UIRoot;
		public GameObject UIParts;
		public GameObject MessageWindow;
		public GameObject SkipBtn;
		public GameObject StoryPopupArea;
		public GameObject MiniRineMessageWindow;
		public GameObject EmoticonPrefab;
		public GameObject SpriteAnimationPrefab;
		public GameObject FlashObj; // 画面にかぶせるカットインのかしましい何か
		public GameObject Confirm; // 分岐用の確認ダイアログ
		public GameObject ConfirmBtn;
		public GameObject InfoText;
		public GameObject EfBattleScenePrefab;

		private Models.StoryStructure story;

		// ----------------------------------------
		// Initialize And Start
		// ----------------------------------------
		void Start()
		{
			csvParser = gameObject.GetComponent<CSVParser> ();
			// The column callback is set up but does nothing; all field mapping happens per line.
			csvParser.onLine = new CSVParser.Event_OnReadLine (OnReadLine);
			csvParser.onColumn = new CSVParser.Event_OnReadColumn (OnReadColumn);
			var csvFilePath = "CsvStory/" + DebugCsvScript;
			csvParser.ParseFromTextAsset(csvFilePath, true);
		}

		// csvパースする
		void Update()
		{
			// Clearing the flag after building the player means one finished parse starts playback
			// only once.
			if (csvParser.process_end_flg) {
				initStoryScript(scripts);
				csvParser.process_end_flg = false;
			}
		}


		// CSVを行ごとに読み込む
		void OnReadLine(int row_idx, string line)
		{
			// ""抜者
			string newLine = line.Replace ("\"", string.Empty);
			// カンマ区切りで一時的にListに格納
			string[] scriptStructure = newLine.Split (',');
			Models.StoryScriptStructure scriptData = new Models.StoryScriptStructure ();
			// Column 0 is never read, and column 1 is the character in every layout.
			scriptData.Character = scriptStructure [1];

			// 通常はここを通る
			if(scriptStructure.Length >= 15 && scriptStructure[10] != "Choice"){
				string size = scriptStructure [2] + "," + scriptStructure[3];
				scriptData.Size = size;
				scriptData.Atlas = scriptStructure [4];
				scriptData.Chara = scriptStructure [6];
				scriptData.Face = scriptStructure [7];
				scriptData.Position = scriptStructure [8];
				scriptData.Text = scriptStructure [9];
				scriptData.Command = scriptStructure [10];
				int tmpIntViewChara;
				// A failed parse leaves the out value at 0, so a blank or non-numeric ViewChara or
				// SelectSize becomes 0.
				bool intViewCharaflag = int.TryParse (scriptStructure [5], out tmpIntViewChara);
				scriptData.ViewChara = tmpIntViewChara;
				scriptData.Act = scriptStructure [11];
				scriptData.SelectAtlas = scriptStructure [12];
				intViewCharaflag = int.TryParse (scriptStructure [13], out tmpIntViewChara);
				scriptData.SelectSize = tmpIntViewChara;
				scriptData.ChoiceFlag = scriptStructure [14];

			} else { // 選択肢だけの処理を追加
				scriptData.Size = scriptStructure [2];
				scriptData.Atlas = scriptStructure [3];
				scriptData.Chara = scriptStructure [5];
				scriptData.Face = scriptStructure [6];
				scriptData.Position = scriptStructure [7];
				// For a Choice row, the comma inside the choice text splits it into columns 8 and
				// 9, which are rejoined; the other fields keep their positions from Command
				// onward.
				if(scriptStructure[10] == "Choice"){
					string text = scriptStructure [8] + "," + scriptStructure[9];
					scriptData.Text = text;
					scriptData.Command = scriptStructure [10];
					int tmpIntViewChara;
					bool intViewCharaflag = int.TryParse (scriptStructure [4], out tmpIntViewChara);
					scriptData.ViewChara = tmpIntViewChara;
					scriptData.Act = scriptStructure [11];
					scriptData.SelectAtlas = scriptStructure [12];
					intViewCharaflag = int.TryParse (scriptStructure [13], out tmpIntViewChara);
					scriptData.SelectSize = tmpIntViewChara;
					scriptData.ChoiceFlag = scriptStructure [14];
				} else { //通常
					scriptData.Text = scriptStructure [8];
					scriptData.Command = scriptStructure [9];
					int tmpIntViewChara;
					bool intViewCharaflag = int.TryParse (scriptStructure [4], out tmpIntViewChara);
					scriptData.ViewChara = tmpIntViewChara;
					scriptData.Act = scriptStructure [10];
					scriptData.SelectAtlas = scriptStructure [11];
					intViewCharaflag = int.TryParse (scriptStructure [12], out tmpIntViewChara);
					scriptData.SelectSize = tmpIntViewChara;
					scriptData.ChoiceFlag = scriptStructure [13];

				}
			}
			// リストに追加
			scripts.Add (scriptData);
		}

		// CSVを列ごとに読み込む
		void OnReadColumn (int row_idx, int col_idx, string col)
		{
		}

		// ストーリーの初期化
		void initStoryScript(List<Models.StoryScriptStructure> scripts){
			// The component is added by type, then fetched by name and cast to StoryBaseCsvPlayer.
			gameObject.AddComponent<StoryScriptCsvPlayer>();
			storyScript = gameObject.GetComponent("StoryScriptCsvPlayer") as StoryBaseCsvPlayer;
			storyScript.UIRoot = UIRoot;
			storyScript.UIParts = UIParts;
			storyScript.MessageWindow = MessageWindow;
			storyScript.SkipBtn = SkipBtn;
			storyScript.StoryPopupArea = StoryPopupArea;
			storyScript.MiniRineMessageWindow = MiniRineMessageWindow;
			storyScript.EmoticonPrefab = EmoticonPrefab;
			storyScript.SpriteAnimationPrefab = SpriteAnimationPrefab;
			storyScript.EfBattleScenePrefab = EfBattleScenePrefab;
			storyScript.FlashObj = FlashObj;
			storyScript.Confirm = Confirm;
			storyScript.ConfirmBtn = ConfirmBtn;
			storyScript.InfoText = InfoText;

			// All UI references are assigned before Init, and Init runs before ScriptPlay receives
			// the whole list.
			storyScript.Init ();
			storyScript.ScriptPlay(scripts);
		}
	}
}
