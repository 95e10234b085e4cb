/*
 * Holds the game's fixed Japanese message texts as static string fields on one struct, loosely
 * grouped by feature: quests, presents, purchases, items and demons, shop, friends, raids, arena,
 * expeditions and facilities. Texts with numbered braces are composite-format templates of the
 * kind string.Format fills, where each {n} takes the n-th argument. Bracketed six-digit hex tags
 * switch the text colour for what follows, and [ffffff] returns it to white. The struct has no
 * instance state, so every caller reads the same shared fields.
 */
using UnityEngine;

namespace C
{
	/// <summary>
	/// The fields are static and neither readonly nor const, so an assignment anywhere replaces the
	/// text for every later reader; creating an instance of the struct gives access to nothing
	/// beyond these shared fields.
	/// </summary>
	internal struct FormatText
	{
		#region 定数
		public static string NEW_CARD_QUEST = "新しい悪魔クエスト";
		/// <summary>
		/// {0} names what was added and {1} where it was added; e.g. arguments "A" and "B" give a
		/// red 「A」, white が, a line break, then a red 「B」 followed by white に追加されました！.
		/// </summary>
		public static string ADD_CARD_QUEST = "[ff0000]「{0}」[ffffff]が\n[ff0000]「{1}」[ffffff]に追加されました！";
		public static string LET_PLAY_MAIN_QUEST = "メインストーリーを進めましょう。";
		/// <summary>
		/// {0} is the quest that was opened and {1} what opened it. Each red name is followed by a
		/// reset to white, so the closing sentence stays white.
		/// </summary>
		public static string OPEN_CARD_QUEST = "悪魔クエスト開放！\n[ff0000]「{0}」[ffffff]を\n[ff0000]{1}[ffffff]で開放しました！\nクリアして悪魔を覚醒させましょう！";
		/// <summary>
		/// The argument order is the reverse of the card-quest text above: {0} is what opened the
		/// quest and {1} the bracketed name. The free and unknown variants below use this same
		/// order, so callers must not swap them.
		/// </summary>
		public static string OPEN_MAIN_QUEST = "[ff0000]{0}[ffffff]で\n[ff0000]「{1}」[ffffff]の\nメインクエストが開放されました！\nストーリーを進めましょう！";
		public static string OPEN_FREE_QUEST = "[ff0000]{0}[ffffff]で\n[ff0000]「{1}」[ffffff]の\nフリークエストが開放されました！";
		public static string OPEN_UNKNOWN_QUEST = "[ff0000]{0}[ffffff]で\n[ff0000]「{1}」[ffffff]の\nクエストが開放されました！";
		public static string OPEN_NEW_AREA = "新しいエリアが開放されました！\nエリア選択で確認しましょう！";
		public static string OPEN_RENSEI = "錬成所で[ff0000]アイテム錬成[ffffff]が\n利用可能になりました！\nマイページをフリックして\n錬成所にいってみましょう。";
		public static string OPEN_NEW_GACHA = "[ff0000]新しい召喚が追加されました。[ffffff]\n召喚のメニューから選択してください。";
		public static string NOT_ENOUGH_QUEST_PT = "必要体力が足りません。\n他のクエストでレベルを上げてから挑戦しよう！";
		public static string NOT_HAVE_QUEST_PT = "行動に必要な体力がありません。";
		public static string CAN_NOT_GO_RESTRICTED_QUEST = "現在このクエストには行けません。\n制限条件をクリアして挑戦してください。";
		public static string CAN_NOT_GO_RESTRICTED_QUEST_BY_QUEST = "現在このクエストには行けません。\n必要なクエストをクリアして挑戦してください。";
		public static string CAN_NOT_GO_RESTRICTED_QUEST_BY_CARD = "現在このクエストには行けません。\n必要な悪魔を手に入れて挑戦してください。";
		public static string NOT_HAVE_QUEST = "現在こちらにクエストはございません。\nメインクエストを進めて、\n新たなクエストを発見しましょう。";
		public static string CAN_NOT_GO_RESTRICTED_STORY_BY_CARD = "まだ対象の悪魔を手に入れていません。\n必要な悪魔を手に入れてください。";
		public static string CAN_NOT_GO_RESTRICTED_QUEST_BY_STORY = "悪魔クエストをクリアすると開放されます";
		/// <summary>
		/// Passing an area name as {0} gives the same first line as the plain story restriction
		/// text above, plus two more lines naming the area in which the target quest must be
		/// cleared.
		/// </summary>
		public static string CAN_NOT_GO_RESTRICTED_QUEST_BY_STORY_WITH_AREA_NAME = "悪魔クエストをクリアすると開放されます\n「{0}」で対象クエストを\nクリアしてください。";
		/// <summary>
		/// The light-blue [33CCFF] tag colours only the new value; e.g. 120 gives 体力が120に上がりました
		/// with just 120 highlighted. The friend-limit and cost-limit texts below follow the same
		/// pattern.
		/// </summary>
		public static string QUEST_RESULT_UP_QUEST_PT = "体力が[33CCFF]{0}[FFFFFF]に上がりました。";
		public static string QUEST_RESULT_UP_FRIEND_MAX_NUM = "フレンド上限が[33CCFF]{0}[FFFFFF]に上がりました。";
		public static string QUEST_RESULT_UP_COST_MAX_NUM = "コスト上限が[33CCFF]{0}[FFFFFF]に上がりました。";
		public static string GET_QUEST_SPOT_REWARD = "[ff0000]「{0}」[ffffff]をGET!!\nプレゼントに送信しました。";
		public static string GET_QUEST_CLEAR_REWARD = "クリア報酬として\n[ff0000]「{0}」[ffffff]を\nプレゼントに送信しました。";
		public static string GET_ABILITY = "{0}が覚醒！\nアビリティ[ff0000]「{1}」[ffffff]を\n習得しました。";
		public static string GET_COMP_REWARD = "お宝\n[ff0000]「{0}」[ffffff]を\nGETしました。\nお宝コンプでボーナスGETしましょう！";
		public static string GET_QUEST_HELPER_NOTHING = "助っ人候補が見つかりませんでした。\nフレンド魔王が出来ると優先的に助っ人に\n参加してくれます。";
		/// <summary>
		/// {0} is the number of demons sent to presents; e.g. 3 gives 所持上限に達したため, a line break,
		/// then 3体の悪魔を… .
		/// </summary>
		public static string LIMIT_CARD_NUM_SEND_PRESENT = "所持上限に達したため\n{0}体の悪魔をプレゼントに送信しました。";
		public static string LIMIT_ITEM_NUM = "これ以上は所持する事ができません。\n魔石を使って拡張するか、\nアイテムを整理しましょう。";
		public static string LIMIT_GACHA_PT = "これ以上仲魔ptを所持できません。";
		public static string PRESENT_RECEIVED_SCENE_NAME = "プレゼント受取済み";
		public static string PRESENT_DEFAULT_SCENE_NAME = "プレゼント";
		/// <summary>
		/// This text and the three that follow begin with a line break and end with a reset to
		/// white, so they read as extra lines added beneath another message.
		/// </summary>
		public static string PRESENT_HAVE_NOT_RECEIVED = "\n一部のプレゼントが受け取れませんでした[ffffff]";
		public static string PRESENT_HAVE_NOT_RECEIVED_CARD = "\n[ff2424]悪魔所持上限に達したため\n一部の悪魔を受け取れませんでした。[ffffff]";
		public static string PRESENT_HAVE_NOT_RECEIVED_ITEM = "\n[ff2424]アイテム所持上限に達したため\n一部のアイテムを受け取れませんでした。[ffffff]";
		public static string PRESENT_HAVE_NOT_RECEIVED_GACHA_PT = "\n[ff2424]仲魔Pt所持上限に達したため\n一部の仲魔Ptを受け取れませんでした。[ffffff]";
		public static string HIKITSUGI_PLAY_DATA = "プレイデータを引き継ぎますか？";
		public static string SUCCESS_HIKITSUGI = "データの引き継ぎが完了しました。\n引き続きゲームをお楽しみ下さい！";
		public static string PURCHASE_NOT_SUPPORT = "このアカウントでは購入が許可されていません。\n再度お試し頂くか、ヘルプからお問い合わせ下さいませ。";
		public static string PURCHASE_SUCCCESS = "　購入処理が完了しました。\n引き続きマギアブレイクを\n　お楽しみ下さい。";
		public static string PURCHASE_FAILED = "購入処理を完了できませんでした。\n再度お試し頂くか、ヘルプからお問い合わせ下さいませ。";
		public static string PURCHASE_LIMIT_BUY = "今月はこれ以上課金出来ません。\n来月の1日までお待ちくださいませ。";
		public static string PURCHASE_FINISHED = "魔石販売は終了いたしました。";
		public static string NO_ELEMENTAL_ITEM = "素材アイテムが不足しています。\nクエストで敵がドロップする\n宝箱から入手しましょう。";
		public static string NOT_HAVE_ITEM = "編成に使用できるアイテムがありません。\n錬成やクエストで入手しましょう。";
		public static string ITEM_NO_SET_SELL_ITEM = "売却するアイテムの個数を設定してください。";
		/// <summary>
		/// {0} is the gold amount; e.g. 500 gives 500ゴールド in orange followed by white で売却しますか?. The
		/// result text below takes the same single argument.
		/// </summary>
		public static string ITEM_COFIRM_SELL = "[fe9948]{0}ゴールド[ffffff]で売却しますか?";
		public static string ITEM_SELL_RESULT = "[fe9948]{0}ゴールド[ffffff]で売却しました。";
		public static string ITEM_LIST_NO_ITEM = "現在アイテムを所持していません。\nクエストの宝箱や敵のドロップで\n入手出来ます。";
		public static string UCARD_UNION_NO_GOLD = "ゴールド不足です。\nクエストで入手するか、悪魔を売却してゴールドを増やしましょう。";
		public static string UCARD_UNION_NO_ELEMENT = "素材悪魔が設定されていません。\n下の一覧からタップして設定しましょう。";
		public static string UCARD_UNION_MAX_LEVEL = "既に最高レベルなため、\n[ff0000]この合成でレベルは上がりません。\n[ffffff]スキル継承や限界突破などは行われます。\n合成しますか？";
		/// <summary>
		/// {0} is a threshold label shown in red before 以上; the normal variant that follows has its
		/// threshold written into the text as LV10 and takes no argument.
		/// </summary>
		public static string UCARD_UNION_ALEART_RARE = "[ff2424]{0}以上[ffffff]の悪魔が対象として\n選択されています。\n合成素材として使用しますが、\nよろしいですか?";
		public static string UCARD_UNION_ALEART_NORMAL = "[ff2424]LV10以上[ffffff]の悪魔が対象として\n選択されています。\n合成素材として使用しますが、\nよろしいですか?";
		public static string UCARD_UNION_CANT_UNION = "既に最高レベルなため、\n[ff0000]これ以上レベルは上げられません。\n[ffffff]ただし、スキル継承や限界突破などは\n行うことができます。";
		public static string UCARD_UNION_EVO_ZERO = "進化可能な悪魔を所持していません。\n進化可能な悪魔を入手してみましょう。";
		public static string UCARD_UNION_CANT_UNION_BASE = "この悪魔はベースとして\n選択することができません。";
		public static string UCARD_UNION_CANT_UNION_MATERIAL = "この悪魔を素材にして\n合成することはできません。";
		public static string UCARD_UNION_CANT_UNION_SKILLMAX = "スキルが最高レベルまで上がっているため\nスキル経験値を取得することはできません。\n合成しますか？";
		public static string UCARD_BUY_RESULT = "悪魔を[fe9948]{0}ゴールド[ffffff]で\n売却しました。";
		/// <summary>
		/// Takes three arguments in this order: demon count, cubes gained, total gold. Passing
		/// fewer than three makes string.Format throw a FormatException. The text ends with a
		/// trailing line break.
		/// </summary>
		public static string UCARD_BUY_CONFIRM = "本当に売却してもよろしいですか?\n悪魔数 {0}体 / 獲得キューブ [fe9948]{1}[ffffff]個\n売却合計 [fe9948]{2}ゴールド[ffffff]\n";
		public static string UCARD_DECK_IN_UNIT = "パーティに所属しているため、\n素材悪魔として選ぶことはできません。";
		public static string UCARD_LOCKING_UNIT = "この悪魔は保護設定となっています。\n素材悪魔として選ぶことはできません。";
		public static string UCARD_GONE_TO_EXPEDITION = "この悪魔は遠征中です。";
		public static string UCARD_ASSIGNED_TO_FACILITY = "この悪魔は施設を担当中です。";
		public static string UCARD_UNION_ASSIGNED_TO_FACILITY = "施設を担当中の悪魔を合成に用いることはできません。";
		public static string UCARD_SHOW_NONE_MAGIABREAK = "[ff0000]マギアブレイクは使用できません。";
		public static string UCARD_UNION_ALEART_LIMITBREAK = "[ff2424]限界突破[ffffff]されている悪魔が\n合成素材として選択されていますが、\nよろしいですか?";
		/// <summary>
		/// {0} is the level required. The text opens in red and never resets, so the whole line
		/// stays red.
		/// </summary>
		public static string UCARD_UNION_EVO_NOT_LV = "[FF0000]LV{0}以上で進化可能になります。";

		/// <summary>
		/// Skill result templates, each with the skill name as {0} in green. LVMAX takes the level
		/// as {1}. LVUP takes the old and new levels as {1} and {2}, so e.g. 3 and 4 give LV：3 → 4
		/// with the 4 highlighted. EX_PLUS takes the experience gained as {1}.
		/// </summary>
		public static string UNION_RESULT_SKILL_LVMAX = "アクティブスキル：[00ff00]「{0}」[ffffff]\nLV：{1}[ffff99](MAX)[ffffff]";
		public static string UNION_RESULT_SKILL_LVUP = "アクティブスキル：[00ff00]「{0}」[ffffff]\nLV：{1} → [ffff99]{2}[ffffff]";
		public static string UNION_RESULT_SKILL_EX_PLUS = "アクティブスキル：[00ff00]「{0}」[ffffff]\n[ff0000]経験値+{1}[ffffff]";
		public static string OVER_LIMIT_UITEM_SEND_PRESENT = "所持上限に達したため、\nプレゼントに送信しました。";
		/// <summary>
		/// These shop info texts end on an opening [ffff99] tag with nothing after it, so any text
		/// appended to them would take that colour.
		/// </summary>
		public static string SHOP_HP_MAX_INFO = "クエストに必要な体力を\n回復します。[ffff99]";
		public static string SHOP_UCARD_EXTENSION_INFO = "悪魔の最大所持数を\n拡張します。[ffff99]";
		public static string SHOP_ITEM_EXTENSION_INFO = "アイテムの最大所持数を\n拡張します。[ffff99]";
		/// <summary>
		/// The cost of one stone and the five-slot step are fixed in the wording here; no
		/// placeholder carries them.
		/// </summary>
		public static string SHOP_HP_MAX_POPUP_INFO = "魔石を1個消費して\n体力を全回復できます。";
		public static string SHOP_UCARD_EXTENSION_POPUP_INFO = "魔石を1個消費して\n悪魔枠を5枠拡張できます。";
		public static string SHOP_ITEM_EXTENSION_POPUP_INFO = "魔石を1個消費して\nアイテム枠を5枠拡張できます。";
		public static string SHOP_CURE_BP = "BPが回復しました。\nレイドバトルに挑戦しましょう！";
		public static string SHOP_CURE_QUEST_PT = "体力が回復しました。\nクエストに挑戦しましょう！";
		public static string SHOP_MAX_QUEST_PT = "体力が減っていません。\nクエストで体力が減った際に\nご利用ください。";
		public static string SHOP_NOT_ENOUGH_STONE = "魔石が足りません。\n魔石は特定クエストの報酬や、\n魔石購入で入手できます。";
		/// <summary>
		/// {0} and {1} are the slot counts before and after; e.g. 50 and 55 give アイテム枠: 50 → 55,
		/// which matches the five-slot step the text states. The demon-slot text below works the
		/// same way.
		/// </summary>
		public static string SHOP_UP_MAX_ITEM_NUM = "アイテム枠を[ff0000]5枠[ffffff]拡張しました。\nアイテム枠: {0} → {1}";
		public static string SHOP_UP_MAX_CARD_NUM = "悪魔枠を[ff0000]5枠[ffffff]拡張しました。\n悪魔枠: {0} → {1}";
		public static string SHOP_CURE_BP_INFO = "レイドバトルに必要な\nBPを回復します。[ffff99]";
		public static string CONFIRM_BUY_STONE = "魔石が不足しています。\n魔石を購入しますか？";
		public static string CONFIRM_GIVEUP = "ギブアップすると、今回獲得した\n悪魔・素材・ゴールドが失われます。\n本当によろしいですか？";
		public static string CAN_NOT_USE_ITEM = "このアイテムを使用可能な\n悪魔がいません。";
		public static string CONFIRM_USE_ITEM = "{0}を使用しますか？";
		/// <summary>
		/// Takes three arguments: the current stone count, then HP before and after, shown in red
		/// and then in green. E.g. 10, 5, 50 gives 現在の魔石所持数： 10 and 体力: 5 → 50.
		/// </summary>
		public static string POPUP_CONFIRM_CURE_QUEST_PT = "[ff2424]魔石を1つ消費[ffffff]して体力を回復しますか？\n現在の魔石所持数： {0}\n体力: [ff0000]{1}[ffffff] → [00ff00]{2}[ffffff]";
		public static string POPUP_SUGGEST_STONE = "ショップで魔石を購入して\n体力を回復しよう！";
		public static string LIMIT_UCARD_NUM = "悪魔所持上限に達しています。\n合成/売却するか悪魔枠を\n拡張してください。";
		public static string LIMIT_UCARD_BUTTON_UNION = "合成/売却";
		public static string LIMIT_UCARD_BUTTON_EXTENSION = "枠拡張";
		public static string LIMIT_UITEM_NUM = "アイテム所持上限に達しています。\n錬成/売却するかアイテム枠を\n拡張してください。";
		public static string LIMIT_UITEM_BUTTON_UNION = "錬成/売却";
		public static string LIMIT_UITEM_BUTTON_EXTENSION = "枠拡張";
		public static string FRIEND_ZERO = "まだフレンドが１人もいません。\nクエスト終了時のフレンド申請や\nフレンド検索でフレンド登録してみよう。";
		public static string FRIEND_CONFIRM_SEND_GIFT = "{0}にこのギフトを贈りますか？";
		public static string FRIEND_SENDED_GIFT = "フレンドのプレゼントにギフトを贈りました。";
		public static string FRIEND_CONFIRM_ALL_SEND_GIFT = "現在表示されている全員に\nこのギフトを贈りますか？";
		public static string FRIEND_NO_REQUEST = "現在フレンド申請はありません。\n強くなって助っ人に\n誘ってもらいましょう！";
		public static string FRIEND_SEARCH_NO_INPUT = "検索したいフレンドの\nユーザーIDを入力してください";
		public static string FRIEND_MAX_NUM = "フレンド数が上限に達しています。\nレベルアップでフレンド上限をUPしましょう。";
		public static string FRIEND_ALREADY = "既にフレンドになっています。";
		public static string FRIEND_REQUESTED = "既にフレンドの申請中です。\n承認を待ちましょう。";
		public static string FRIEND_WAS_REQUESTED = "既にプレイヤーからの申請があったため\n承認してフレンドになりました。";
		public static string FRIEND_SEND_REQUEST = "このプレイヤーにフレンド申請しました。\n承認を待ちましょう。";
		public static string FRIEND_ALL_REMOVE_INFORMATION = "削除したい申請を選択してください。";
		public static string FRIEND_ALL_REMOVE_REQUEST = "申請を一括削除しても、よろしいですか？";
		/// <summary>
		/// In this group, {0} is the number of requests affected; e.g. 2 gives 申請を2件… .
		/// </summary>
		public static string FRIEND_ALL_REMOVE_SEND_REQUEST = "こちらからの申請を{0}件削除します。\nよろしいですか？";
		public static string FRIEND_ALL_REMOVE_REQ_REQUEST = "相手からの申請を{0}件断ります。\nよろしいですか？";
		public static string FRIEND_ALL_ACCEPT_REQUEST = "申請を{0}件承認しても、よろしいですか？";
		public static string FRIEND_REQUEST_NOT_SELECT = "選択している申請がありません。";
		public static string FRIEND_REQ_REQUEST_NOT_SELECT = "選択している相手からの申請がありません";
		public static string FRIEND_SEND_REQUEST_NOT_SELECT = "選択しているこちらからの\n申請がありません";
		public static string FRIEND_ADD_REQUEST_RESULT = "申請を{0}件承認しました";
		public static string FRIEND_ADD_REQUEST_STATUS_NOT_REQ = "対象ユーザーから\nあなたへの仲魔申請はありません。";
		public static string FRIEND_ADD_REQUEST_STATUS_USER_MAX = "あなたの仲魔数が最大に達しました。";
		public static string FRIEND_ADD_REQUEST_STATUS_FRIEND_MAX = "対象ユーザーの仲魔数が最大です。";
		public static string FRIEND_ADD_REQUEST_STATUS = "一部の申請が承認できませんでした。";
		public static string FRIEND_NEW_GIFT_ITEM_MESSAGE = "新しいアイテムが追加されました!!";
		public static string SERIAL_REWARD_GET = "報酬をプレゼントに送信しました！";
		public static string CHANGE_COMMENT_OR_NICKNAME = "「[fe9948]{0}[ffffff]」に変更しました。";
		public static string COPY_USER_ID = "IDをコピーしました。お友達に教えて\nフレンド検索してもらいましょう。";
		/// <summary>
		/// Both story-library texts start with three line breaks, which pushes their first visible
		/// line three rows down.
		/// </summary>
		public static string MAIN_STORY_LIBERATION_EXPLAIN = "\n\n\nクリアしたストーリーを\n見返すことが出来ます。\nメインストーリーを進める\nことで随時開放されます。";
		public static string CARD_STORY_LIBERATION_EXPLAIN = "\n\n\nクリアした悪魔ストーリーを\n見返すことが出来ます。\n悪魔ストーリーはエリア毎に\n分かれています。";
		public static string NICKNAME_NO_INPUT = "魔王名を入力してください。";
		/// <summary>
		/// {0} is the maximum number of characters allowed in the name.
		/// </summary>
		public static string OVER_NICKNAME_LENGTH = "{0}文字以内で入力してください。";
		public static string CONFIRM_SET_NICKNAME = "「{0}」でよろしいでしょうか？";
		public static string CAN_NOT_DO_CONNECT_ERROR = "実行できませんでした。\n電波状態の良い場所で\nリトライしてください。[0000]";
		public static string RETURN_TOP = "はじめから";
		public static string NO_CLEAR_QUEST_RESULT = "まだクリアしていないクエストです。\n不正なアクセスです。";
		public static string NO_DATA = "データの取得に失敗しました。\n再度お試し下さい。\n繰り返すようであれば、\n再起動をお試し下さい。";
		public static string HIKITSUGI_ERROR = "入力に誤りがあるため、\n引継ぎできません。";
		public static string VERSION_UP_APPLI = "[ff0000]アプリが古い場合[ffffff]には新しいバージョンのアプリをインストールしてくださいませ。\n[ff0000]アプリが最新版の場合[ffffff]には現在更新作業中です。しばらくお待ち下さいませ。\n";
		public static string EVENT_FINISH = "イベントは終了しました。";
		public static string NO_OFFER_FLAG = "現在キャンペーンは開催しておりません";
		public static string SHOP_CURE_RAID_ATTACK_PT = "BPが回復しました！";
		public static string NOT_ENOUGH_RAID_ATTACK_PT = "BPが足りません。\n";
		/// <summary>
		/// {0} appears twice, once for the item spent and once in its held-count label, so four
		/// arguments fill five slots: item name, count held, BP before, BP after.
		/// </summary>
		public static string POPUP_CONFIRM_CURE_RAID_ATTACK_PT_BY_ITEM = "[ff2424]{0}を1つ消費[ffffff]してBPを回復しますか？\n現在の{0}所持数： {1}\nBP: [ff0000]{2}[ffffff] -> [00ff00]{3}[ffffff]";
		/// <summary>
		/// Without an item name, the arguments shift down by one: stone count, BP before, BP after.
		/// </summary>
		public static string POPUP_CONFIRM_CURE_RAID_ATTACK_PT_BY_COIN = "[ff2424]魔石を1つ消費[ffffff]してBPを回復しますか？\n現在の魔石所持数： {0}\nBP: [ff0000]{1}[ffffff] -> [00ff00]{2}[ffffff]";
		public static string RAID_RESCUE_CAUTION_NO_FINDER = "発見者ではないため\n応援を呼ぶことができません！";
		public static string RAID_RESCUE_CAUTION_NO_ATTACK = "一度攻撃すると\n応援を呼ぶことが出来ます。\n攻撃しましょう！";
		public static string RAID_RESCUE_CAUTION_PROCESSED = "既に救援依頼済みです。";
		/// <summary>
		/// {0} is the number of players the rescue request went to.
		/// </summary>
		public static string RAID_RESCUE_CAUTION_PROCESS = "[ffff99]{0}人[ffffff]に救援依頼を送りました！";
		public static string RAID_RESCUE_CAUTION_NO_FREE_ATTACK = "残り回数が0回の為、BPを1消費して\n通常攻撃を開始します。";
		public static string RAID_ESCAPED = "クエストに行ってボスを探せ！";
		public static string RAID_RUN = "討伐制限時間を超えたため、\n逃げられてしまいました。\n新しいレイドボスを探しましょう！";
		public static string RAID_CRUSH = "このボスは既に討伐されました。\nクエストに挑戦して、\n新しいレイドボスを探しましょう！";
		public static string RAID_NOT_FOUND_BY_MAP = "討伐できるレイドボスが存在しません。";
		/// <summary>
		/// {0} is the boss name, {1} its level and {2} the reward, shown in light blue.
		/// </summary>
		public static string RAID_GET_RANDOM_REWARD = "{0} LV:[ffff99]{1}[ffffff] を撃破！\n討伐報酬として「[33ccff]{2}[ffffff]」を\nプレゼントに送付しました！";
		/// <summary>
		/// Here {2} is the player who defeated the boss, placed before the honorific さん.
		/// </summary>
		public static string RAID_GET_BATTLE_JOIN_REWARD = "{0} LV:[ffff99]{1}[ffffff]を {2}さんが討伐！\n参加報酬をプレゼントに送付しました！";
		public static string RAID_GET_EVENT_PT_REWARD = "「[ffff99]{0}[ffffff]」をクリア！\n「[33ccff]{1}[ffffff]」を\n討伐pt達成報酬として\nプレゼントに送付しました！";
		public static string PVP_MATCHING_WIN_MESSAGE = "アリーナ対戦イベント、防衛勝利報酬をプレゼントに送付しました!";
		/// <summary>
		/// {0} is the number of successful defences.
		/// </summary>
		public static string PVP_MATCHING_WIN_COUNT_MESSAGE = "あなたのパーティが{0}回防衛勝利しました!";
		public static string GET_PVP_OPPONENT_NOTHING = "対戦相手が見つかりませんでした。";
		public static string PVP_GET_EVENT_PT_REWARD = "「[ffff99]{0}[ffffff]」をクリア！\n「[33ccff]{1}[ffffff]」を\nアリーナポイント達成報酬として\nプレゼントに送付しました！";
		/// <summary>
		/// {0} is the damage multiplier; e.g. 2 gives ダメージが, a line break, then 2倍になります.
		/// </summary>
		public static string PVP_DAMAGE_BONUS_NOTICE = "アリーナ対戦アタックチャンスです！\nアリーナ対戦で与えるダメージが\n{0}倍になります！\n強敵に挑みましょう！";
		/// <summary>
		/// {0} names the points that are short and {1} what will be used to restore them.
		/// </summary>
		public static string PVP_POINT_RECOVER_CONFIRM = "{0}が足りません。\n{1}を使用して回復しますか？";
		public static string PVP_POINT_IN_SHORT = "{0}が足りません。";
		public static string DECK_HAS_GONE_TO_EXPEDITION = "このパーティは遠征中です。";
		public static string DECK_CONTAINS_GONE_UCARD = "パーティに遠征中の悪魔が含まれています。";
		public static string DECK_CONTAINS_OTHER_DECK_CARD = "他のパーティに参加している悪魔が含まれています。";
		/// <summary>
		/// {0} identifies the party that is away; the departure text below uses it in the same way.
		/// </summary>
		public static string EXPEDITION_HAS_NOT_FINISHED = "現在パーティ{0}が遠征中です。\n遠征を中断して帰還させますか？";
		public static string CARD_GET_EXPERIENCE = "悪魔経験値{0}を取得しました！";
		public static string NO_EXPEDITION_EXECUTABLE = "実行可能な遠征がありません。";
		public static string EXPEDITION_DEPARTURE = "パーティ{0}が遠征に出発しました";
		public static string EXPEDITION_DATA_BROKEN = "遠征データが正常に取得できませんでした。";
		public static string EXPEDITION_ACQUIRE_SPECIAL_REWARD = "特別報酬をプレゼントに送信しました。";
		/// <summary>
		/// {0} is inserted as given, so the caller must supply the remaining time with its unit
		/// already worded. The eight-hour interval exists only as text here.
		/// </summary>
		public static string EXPAND_CHANGE_OWNER_NO_TIME = "[ff2424]担当変更は8時間に1回のみ可能です。\n[ffffff]あと約[ffff99]{0}[ffffff]で再変更が可能です。";
		public static string EXPAND_CHANGE_OWNER_CONFIRM = "担当悪魔を変更します。\n[ff2424]一度担当を変更すると\n8時間は変更できません。";
		public static string EXPAND_REMOVE_OWNER_CONFIRM = "担当悪魔を解任します。";
		/// <summary>
		/// {0} is the demon's name and {1} its level; e.g. a level of 12 shows as Lv12 in light
		/// yellow.
		/// </summary>
		public static string EXPAND_FINISH_CHANGE_OWNER = "担当悪魔を\n[ffff99]{0} Lv{1}[ffffff]に\n変更しました。";
		public static string EXPAND_CHANGE_OWNER_SELLECTED_CARD = "すでに選択済みの悪魔です。";
		public static string EXPAND_CHANGE_OWNER_DECK_CARD = "編成中の悪魔は選択できません。";
		/// <summary>
		/// {0} is the number of stones spent and {1} the number of gems gained.
		/// </summary>
		public static string EXPAND_GEM_PURCHASE_RESULT = "魔石{0}個を消費して\nジェム{1}個を取得しました。";
		public static string EXPAND_FINISH_REMOVE_OWNER = "担当悪魔を解任しました。";
		/// <summary>
		/// Ends on an open yellow [ffff00] tag, so whatever follows it in the same label turns
		/// yellow; the reward text below opens with its own reset to white.
		/// </summary>
		public static string EXPAND_RECEIVE_MISSION_REWARD_TITLE = "[ff0000]ミッション報酬を受け取りました！[ffff00]";
		public static string EXPAND_RECEIVE_MISSION_REWARD = "[ffffff]受け取った報酬は\nプレゼントに送信しました。";
		/// <summary>
		/// {0} names what levelled up and {1} the new level.
		/// </summary>
		public static string EXPAND_LEVELUP = "{0}のレベルが{1}に上がりました。";
		/// <summary>
		/// {0} is the gem cost of finishing at once; the build variant below takes the same single
		/// argument.
		/// </summary>
		public static string EXPAND_HARVEST_IMMEDIATELY_NOTICE = "ジェム{0}個を消費して\n報酬をすぐに受け取ります";
		public static string EXPAND_BUILD_IMMEDIATELY_NOTICE = "ジェム{0}個を消費して\n建築をすぐに完了させます";
		public static string EXPAND_HARVEST_NOT_NEED_GEM = "今すぐ報酬を受け取り可能です。";
		public static string EXPAND_CURRENT_GEM = "現在のジェム所持数 {0}個";
		public static string EXPAND_LESS_JEM = "ジェムが足りません。";
		/// <summary>
		/// {0} is hours and {1} minutes; e.g. 2 and 5 give あと2時間5分, since the template adds no zero
		/// padding.
		/// </summary>
		public static string EXPAND_REMAIN_TIME_TO_HARVEST = "報酬受取まであと{0}時間{1}分";
		/// <summary>
		/// Opens with a reset to white and has no subject, so it only reads as a sentence when it
		/// is joined after a mission name.
		/// </summary>
		public static string EXPAND_MISSION_CLEAR = "[ffffff]をクリアしました！\nミッション報酬を受け取りましょう！";
		public static string EXPAND_BUILD_FACILITY_RESULT = "{0}の建造を開始しました。";
		public static string EXPAND_CHANGE_FACILITY_RESULT = "{0}へ変更しました。";
		public static string EXPAND_CANCEL_CONSTRUCTION = "建造を中止し、資材を回収しました。\n";
		public static string EXPAND_CANCEL_CONSTRUCTION_CONFIRM = "資材を回収できますが、資金は回収できません。\n建造を中止してもよろしいですか？";
		/// <summary>
		/// {0} is the current facility level and {1} the maximum; e.g. 3 and 10 give 施設Lv： 3/10.
		/// </summary>
		public static string EXPAND_LVUP_POPUP_LEVEL_LABEL = "施設Lv： {0}/{1}";
		public static string EXPAND_FINISH_HARVEST = "報酬をプレゼントに送信しました。";
		public static string EXPAND_UPWELL_EFFECT_CARD = "合成素材悪魔を召喚する。";
		public static string EXPAND_UPWELL_EFFECT_MATERIAL = "建築資材を生成する。";
		public static string EXPAND_DEMON_REQUIRED_FOR_EFFECT = "発動には担当悪魔の設定が必要。";
		public static string EXPAND_HAS_NOT_BEEN_OPEND_YET = "解放条件を満たしていません。\n";
		public static string EQUIPMENT_DO_NOT_HAVE_ENOUGH = "このアイテムはすべて装備中です。";
		public static string EQUIPMENT_CANNOT_EQUIP = "対象の悪魔はこのアイテムを装備できません。";
		/// <summary>
		/// {0} is the number of stones taken back; the login-bonus text below takes the same
		/// argument.
		/// </summary>
		public static string RETRIEVE_COIN_FROM_PRESENT = "プレゼントから魔石{0}個を回収しました。";
		public static string RETRIEVE_COIN_FROM_LOGIN = "ログインボーナスから魔石{0}個を回収しました。";
		public static string IN_SHORT_OF_STONE = "魔石が足りません。";
		#endregion 定数
	}
}
