/*
 * Drives a quest-progress panel: quest and area labels, a current/total enemy counter, a stage
 * gauge with a moving player icon, and a small scene of a player unit, a queue of enemy slots and
 * a boss unit. init stores the battle model and the menu flag, and viewUpdate then refreshes the
 * labels and the gauge, which also places the player icon. After that it either plays the
 * CharacterAction coroutine chain or, in menu mode, lays out a static looping scene through
 * SetUnitPosition. Enemy count and index are read live from the battle model on each access. Tween
 * components are reused when present and otherwise created with Begin, and every duration is
 * divided by PlaySpeed. Which slots and whether the boss show is decided by EnemyUnitVisCheck and
 * checkFirstVis from the number of enemies left after the current one.
 */
namespace C.NewQuestBattle.ViewModel
{
    /// <summary>
    /// Unity serializes the public GameObject fields and PlaySpeed; the code assumes every one is
    /// assigned and dereferences them without null checks.
    /// </summary>
    public class NextBattleBox : UnityEngine.MonoBehaviour
    {
        #region Field

        /// <summary>
        /// PlayerUnit needs a child named "0" with a UISprite for changeSprite. EnemyUnits needs
        /// children "Enemy0" to "Enemy6", each with a UISprite, because ResetPosition and
        /// SetUnitPosition use each lookup unchecked. BossUnit needs a UISprite for its depth.
        /// </summary>
        public UnityEngine.GameObject PlayerUnit, BossUnit, EnemyUnits;
        public UnityEngine.GameObject[] EnemyUnit;
        /// <summary>
        /// PlayerIcon is the marker DrawIcons slides along the gauge. BaseEnemyIcon gives its y and
        /// width reference for a one-enemy quest and its final position on the last enemy.
        /// </summary>
        public UnityEngine.GameObject PlayerIcon, BaseEnemyIcon;
        /// <summary>
        /// Only element 0 is read, by DrawIcons when there is more than one enemy, so the array
        /// must then hold at least one icon.
        /// </summary>
        public UnityEngine.GameObject[] EnemyIcon;
        /// <summary>
        /// The first five need a UILabel. MaxNum's localScale is also the rest scale for both
        /// counter tweens. StageGauge needs a UIFillProgressBar plus a child named "Bar" whose x
        /// scale DrawIcons treats as the gauge length.
        /// </summary>
        public UnityEngine.GameObject TitleName, AreaName, MaxNum, CurrentNum, OldNum, StageGauge;
        /// <summary>
        /// Every tween duration and wait is a base time divided by this, so 1.5 turns a 0.3 s
        /// counter tween into 0.2 s. It must stay positive, because zero makes the divisions
        /// infinite and the waits never end.
        /// </summary>
        public float PlaySpeed = 1.5f;

        /// <summary>
        /// Set by init. SetLabels and GaugeAnimation return early while it is null, but the count
        /// and index properties read it directly, so init must run before viewUpdate.
        /// </summary>
        private C.NewQuestBattle.Model.QuestBattle battle;
        /// <summary>
        /// True selects the static looping layout and an instant gauge; false selects the counter
        /// roll and the animated advance sequence.
        /// </summary>
        private bool MenuMode;

        public int _EnemyCount = 10, _currentEnemyIndex;

        /// <summary>
        /// Read on every access from the battle's current stage, so a refresh always uses the
        /// model's present value rather than a copy held here.
        /// </summary>
        private int EnemyCount
        {
            get { return battle.currentStage.EnemyCount; }
            set { this._EnemyCount = value; }
        }
        /// <summary>
        /// Zero-based index of the enemy being fought, read live from the model; the label, gauge
        /// and icon code add one where a count is needed.
        /// </summary>
        private int currentEnemyIndex
        {
            get { return battle.currentEnemyIndex; }
            set { this._currentEnemyIndex = value; }
        }
        private bool BossBattle
        {
            // True only on the last enemy: with 5 enemies, index 4 gives 4 + 1 == 5. A one-enemy
            // quest is a boss battle from index 0.
            get { return this.currentEnemyIndex + 1 == this.EnemyCount ? true : false; }
        }

        /// <summary>
        /// Pose counter fed to changeSprite. CharacterAction resets it to 0 and each use increments
        /// it, so a first-enemy run shows poses 0 (Walk01), 1 (ExMark), 2 (Wait) and 3 (Attack).
        /// Later enemies show 2, 1, 2, 3, because StartAction sets pose 2 directly yet still bumps
        /// the counter.
        /// </summary>
        private int viewShellId;

        #endregion

        #region Method

        public void open()
        {
            if (this.battle == null) return;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void init(NewQuestBattle.Model.QuestBattle qb, bool MenuType)
        {
            this.MenuMode = MenuType;

            // The null test is taken before the assignment so the player unit's visibility is set
            // only on the first init; later calls swap the model and the mode but leave PlayerUnit
            // alone.
            var isNull = (this.battle == null);
            this.battle = qb;

            if (isNull)
            {
                // Menu mode shows the player at once; otherwise it stays hidden until
                // ResetPosition activates it at the start of CharacterAction.
                if (this.MenuMode)
                    this.PlayerUnit.SetActive(true);
                else
                    this.PlayerUnit.SetActive(false);
            }
        }

        /// <summary>
        /// 表示を更新
        /// </summary>
        public void viewUpdate()
        {
            // Labels and gauge are refreshed first from the current model, then the scene is
            // either animated over time or laid out at once.
            this.SetLabels();
            this.GaugeAnimation();

            // StartCoroutine needs this GameObject active; CharacterAction spans many frames while
            // viewUpdate returns immediately.
            if (!this.MenuMode)
                this.StartCoroutine(this.CharacterAction());
            else
                this.SetUnitPosition();
        }

        /// <summary>
        /// クエスト名、エリア名のセット
        /// </summary>
        private void SetLabels()
        {
            if (this.battle == null) return;
            var area = this.battle.quest.Area;
            // Falls back to the quest name when the quest has no area, so both labels can then
            // show the same text.
            string areaName = (area != null) ? area.Name : this.battle.quest.Name;

            this.AreaName.GetComponent<UILabel>().text = areaName;
            this.TitleName.GetComponent<UILabel>().text = this.battle.quest.Name;
            this.MaxNum.GetComponent<UILabel>().text = this.EnemyCount.ToString();
            // The counter is one-based: index 2 of 10 shows "3" beside a maximum of "10".
            this.CurrentNum.GetComponent<UILabel>().text = (this.currentEnemyIndex + 1).ToString();

            if (!this.MenuMode)
            {
                // changeNum fades OldNum to alpha 0 and grows it to three times MaxNum's scale, so
                // alpha and scale are restored here before it is shown again.
                UnityEngine.Color C = this.OldNum.GetComponent<UILabel>().color;
                C.a = 1;
                this.OldNum.GetComponent<UILabel>().color = C;

                this.OldNum.transform.localScale = this.MaxNum.transform.localScale;
                this.OldNum.SetActive(true);
                // OldNum shows the zero-based index, which equals the previous one-based number:
                // index 2 shows "2" while CurrentNum shows "3", and the first enemy shows "0".
                this.OldNum.GetComponent<UILabel>().text = this.currentEnemyIndex.ToString();

                // CurrentNum shrinks from three times MaxNum's scale down to it. When it finishes,
                // the tween sends changeNum to this GameObject by name, so the method name must
                // stay as it is for the hand-off to happen.
                TweenScale TS = this.CurrentNum.GetComponent<TweenScale>();
                if (TS != null)
                {
                    // Disable, set values, Reset, then enable restarts an existing tween from its
                    // from value. No duration is set in this branch, so an existing tween keeps
                    // its own.
                    TS.enabled = false;
                    TS.from = this.MaxNum.transform.localScale * 3;
                    TS.to = this.MaxNum.transform.localScale;
                    TS.callWhenFinished = "changeNum";
                    TS.eventReceiver = this.gameObject;
                    TS.Reset();
                    TS.enabled = true;
                }
                else
                {
                    // With no tween yet, Begin adds and starts one with a 0.3 s base duration;
                    // from is set afterwards so it grows down from three times size.
                    TS = TweenScale.Begin(this.CurrentNum, (0.3f / this.PlaySpeed), this.MaxNum.transform.localScale);
                    TS.from = this.MaxNum.transform.localScale * 3;
                    TS.callWhenFinished = "changeNum";
                    TS.eventReceiver = this.gameObject;
                }
            }
        }

        /// <summary>
        /// ゲージのアニメーション
        /// </summary>
        private void GaugeAnimation()
        {
            if (this.battle == null) return;
            // The bar maximum is the enemy total, and menu mode turns off smooth change so the bar
            // jumps straight to its value.
            this.StageGauge.GetComponent<UIFillProgressBar>().valueMax = this.EnemyCount;
            if (this.MenuMode)
                this.StageGauge.GetComponent<UIFillProgressBar>().effectSmoothChange = false;

            float GaugeLength = 1f;

            // Fill is (index + 1) / count, clamped to 1: index 1 of 4 gives 0.5 and the last enemy
            // gives 1. With one enemy or a count of zero the division is skipped and the bar is
            // full.
            if (this.EnemyCount > 1)
            {
                GaugeLength = (float)(this.currentEnemyIndex + 1) / this.EnemyCount;
                if (GaugeLength > 1)
                    GaugeLength = 1f;
            }

            this.StageGauge.GetComponent<UIFillProgressBar>().SetValueF(GaugeLength);

            // DrawIcons is only called here, after the null check, so it does not run without a
            // battle.
            this.DrawIcons();
        }

        #region CharacterSprite

        /// <summary>
        /// キャラのスプライトの変更
        /// </summary>
        /// <param name="tgt"> walk, exm, wait, atk </param>
        private System.Collections.IEnumerator changeSprite(int tgt)
        {
            // The sprite lives on the child "0" of the player unit; the pose index 0 to 3 picks
            // its offset, size and sprite name together.
            var unit = this.PlayerUnit.transform.FindChild("0");
            var position = UnityEngine.Vector3.zero;
            var scale = UnityEngine.Vector3.zero;
            scale.z = 1.0f;
            var spName = string.Empty;
            // An index outside 0 to 3 leaves position zero, scale (0, 0, 1) and an empty sprite
            // name, so the player sprite collapses.
            switch (tgt)
            {
                case 0:
                    position.x = 0f;
                    position.y = 0f;
                    scale.x = 80f;
                    scale.y = 75f;
                    spName = "QuestAdvance_Walk01";
                    break;
                case 1:
                    position.x = 18f;
                    position.y = 0f;
                    scale.x = 87f;
                    scale.y = 106f;
                    spName = "QuestAdvance_ExMark";
                    break;
                case 2:
                    position.x = 1.5f;
                    position.y = 0f;
                    scale.x = 72f;
                    scale.y = 72f;
                    spName = "QuestAdvance_Wait";
                    break;
                case 3:
                    position.x = 7f;
                    position.y = 0f;
                    scale.x = 78f;
                    scale.y = 78f;
                    spName = "QuestAdvance_Attack";
                    break;
            }

            unit.localPosition = position;
            unit.localScale = scale;
            unit.GetComponent<UISprite>().spriteName = spName;

            // The single yield only makes this a coroutine: StartCoroutine runs everything above
            // it at once, so callers see the new pose in the same frame.
            yield return null;
        }

        #endregion

        #region ViewAction

        /// <summary>
        /// 現在のUnits, Bossの位置を初期化する
        /// </summary>
        private void ResetPosition(bool nowBoss, int enmId, int limit)
        {
            // Puts the seven enemy slots, the row and the boss into their pre-animation state.
            // enmId is the zero-based current index and limit is the number of enemies after it.
            // The player is activated here because init leaves it hidden outside menu mode.
            this.PlayerUnit.SetActive(true);

            UnityEngine.Transform unit; UnityEngine.Vector3 position;
            UISprite us;
            // Slot 0 is the front spot at depth 10. Slots 1 and 4 sit on the lower row (y -19,
            // depth 3), 2 and 5 on the middle row (y 9.5, depth 2), and 3 and 6 on the upper row
            // (y 42, depth 1). Slots 4 to 6 are 72 units left of 1 to 3.
            for (int i = 0; i < 7; i++)
            {
                unit = this.EnemyUnits.transform.FindChild("Enemy" + i);
                position = UnityEngine.Vector3.zero;
                us = unit.GetComponent<UISprite>();

                switch (i)
                {
                    case 0:
                        us.depth = 10;
                        position.x = 113f;
                        position.y = 9.5f;
                        break;
                    case 1:
                        us.depth = 3;
                        position.x = 36f;
                        position.y = -19f;
                        break;
                    case 2:
                        us.depth = 2;
                        position.x = 80f;
                        position.y = 9.5f;
                        break;
                    case 3:
                        us.depth = 1;
                        position.x = 36f;
                        position.y = 42f;
                        break;
                    case 4:
                        us.depth = 3;
                        position.x = -36f;
                        position.y = -19f;
                        break;
                    case 5:
                        us.depth = 2;
                        position.x = 8f;
                        position.y = 9.5f;
                        break;
                    case 6:
                        us.depth = 1;
                        position.x = -36f;
                        position.y = 42f;
                        break;
                    default:
                        break;
                }
                // Positions are reset before any visibility choice, so hidden slots also start
                // from their home spot when shown later.
                unit.localPosition = position;

                //1体

                if (this.EnemyCount == 1)
                {
                    // A one-enemy quest hides every slot; only the boss unit is shown.
                    unit.gameObject.SetActive(false);
                    continue;
                }

                //ボス
                if (nowBoss)
                {
                    // On the boss enemy only slot 0 remains, which StartAction then knocks away;
                    // the rest are hidden.
                    if (i == 0)
                        unit.gameObject.SetActive(true);
                    else
                        unit.gameObject.SetActive(false);
                    continue;
                }

                //ボス以外の0Unit
                if (i == 0)
                {

                    // For the first enemy slot 0 is hidden, since initStartAction knocks nothing
                    // away; from the second enemy on it is shown for StartAction.
                    if (enmId == 0)
                        unit.gameObject.SetActive(false);
                    else
                        unit.gameObject.SetActive(true);
                    continue;
                }

                //表示表示されているUnits
                bool vis = EnemyUnitVisCheck(limit, i);
                unit.gameObject.SetActive(vis);
            }

            us = this.BossUnit.GetComponent<UISprite>();
            us.depth = 2;

            //Boss
            if (enmId == 0)
            {
                this.EnemyUnits.transform.localPosition = new UnityEngine.Vector3(-283.5f, 66f, 0f);
                this.BossUnit.SetActive(true);
            }
            else
            {
                if (checkFirstVis(limit))
                {
                    this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-160f, 66f, 0f);
                    this.BossUnit.SetActive(true);
                }
                else
                {
                    this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-232f, 66f, 0f);
                    this.BossUnit.SetActive(false);
                }
            }

        }


        /// <summary>
        /// 開始シーンの演出
        /// </summary>
        private System.Collections.IEnumerator initStartAction(bool nowBoss, int enmId, int limit)
        {
            // viewShellId is 0 here, so the walk pose is set and the counter moves to 1.
            this.StartCoroutine(this.changeSprite(this.viewShellId));
            this.viewShellId++;

            // The player slides from x 205 to 80 while the enemy row slides from -283.5 to -136,
            // both over 0.4 s base; unlike the counter tween, the duration is set on existing
            // tweens too.
            var tp = this.PlayerUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = new UnityEngine.Vector3(205f, 93f, 0f);
                tp.to = new UnityEngine.Vector3(80f, 93f, 0f);
                tp.duration = (0.4f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.PlayerUnit, (0.4f / this.PlaySpeed), new UnityEngine.Vector3(80f, 93f, 0f));
                tp.from = new UnityEngine.Vector3(205f, 93f, 0f);
                tp.style = UITweener.Style.Once;
            }

            tp = this.EnemyUnits.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = new UnityEngine.Vector3(-283.5f, 66f, 0f);
                tp.to = new UnityEngine.Vector3(-136f, 66f, 0f);
                tp.duration = (0.4f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.EnemyUnits, (0.4f / this.PlaySpeed), new UnityEngine.Vector3(-136f, 66f, 0f));
                tp.from = new UnityEngine.Vector3(-283.5f, 66f, 0f);
                tp.style = UITweener.Style.Once;
            }

            // The boss joins from -212 to -160 only when fewer than five enemies remain after this
            // one, matching the visibility ResetPosition gave it.
            if (this.checkFirstVis(limit))
            {
                this.BossUnit.SetActive(true);

                tp = this.BossUnit.GetComponent<TweenPosition>();
                if (tp != null)
                {
                    tp.enabled = false;
                    tp.from = new UnityEngine.Vector3(-212f, 66f, 0f);
                    tp.to = new UnityEngine.Vector3(-160f, 66f, 0f);
                    tp.duration = (0.4f / this.PlaySpeed);
                    tp.style = UITweener.Style.Once;
                    tp.Reset();
                    tp.enabled = true;
                }
                else
                {
                    tp = TweenPosition.Begin(BossUnit, (0.4f / this.PlaySpeed), new UnityEngine.Vector3(-160f, 66f, 0f));
                    tp.from = new UnityEngine.Vector3(-212f, 66f, 0f);
                    tp.style = UITweener.Style.Once;
                }
            }
            else
            {
                this.BossUnit.SetActive(false);
            }

            // The 0.6 s base wait outlasts the 0.4 s slides, so the next step starts with
            // everything in place.
            yield return new UnityEngine.WaitForSeconds(0.6f / this.PlaySpeed);
        }

        /// <summary>
        /// 通常の演出
        /// </summary>
        private System.Collections.IEnumerator StartAction(bool nowBoss, int enmId, int limit)
        {

            // The boss is put at -160 when fewer than six enemies remain and at -232 otherwise;
            // its visibility stays as ResetPosition left it.
            if (limit < 6)
                this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-160f, 66f, 0f);
            else
                this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-232f, 66f, 0f);

            // Slot 0 is forced visible at the front spot to play the enemy being knocked away.
            var enmy = this.EnemyUnits.transform.FindChild("Enemy0");
            var startPos = UnityEngine.Vector3.zero;
            if (enmy != null)
            {
                enmy.gameObject.SetActive(true);
                startPos.x = 113f; startPos.y = 9.5f;
                enmy.localPosition = startPos;
            }

            // Pose 2 is set directly, but the counter still advances to 1, so PlayerBackAction
            // next uses pose 1.
            this.StartCoroutine(this.changeSprite(2));
            this.viewShellId++;

            // The player leaps: it tilts to -45 degrees and rises from (42, 93) to (57, 160), both
            // over 0.15 s base.
            var tr = this.PlayerUnit.GetComponent<TweenRotation>();
            if (tr != null)
            {
                tr.enabled = false;
                tr.from = new UnityEngine.Vector3(0f, 0f, 0f);
                tr.to = new UnityEngine.Vector3(0f, 0f, -45f);
                tr.duration = (0.15f / this.PlaySpeed);
                tr.Reset();
                tr.enabled = true;
            }
            else
            {
                tr = TweenRotation.Begin(this.PlayerUnit, (0.15f / this.PlaySpeed), UnityEngine.Quaternion.Euler(0, 0, -45f));
                tr.from = new UnityEngine.Vector3(0f, 0f, 0f);
                tr.to = new UnityEngine.Vector3(0f, 0f, -45f);
            }

            var tp = this.PlayerUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = new UnityEngine.Vector3(42f, 93f, 0f);
                tp.to = new UnityEngine.Vector3(57f, 160f, 0f);
                tp.duration = (0.15f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.PlayerUnit, (0.15f / this.PlaySpeed), new UnityEngine.Vector3(57f, 160f, 0f));
                tp.from = new UnityEngine.Vector3(42f, 93f, 0f);
                tp.style = UITweener.Style.Once;
            }

            SoundManager.Instance.PlaySE("SE018");

            // A 0.05 s base pause lets the leap begin before the enemy is hit.
            yield return new UnityEngine.WaitForSeconds(0.05f / PlaySpeed);


            // The front enemy flies from (113, 9.5) to (-138, 109.5) while spinning from 45 back
            // to 0 degrees, all over 0.5 s base.
            if (enmy != null)
            {
                startPos.x = 113f; startPos.y = 9.5f;
                tp = enmy.GetComponent<TweenPosition>();
                if (tp != null)
                {
                    tp.enabled = false;
                    tp.from = startPos;
                    tp.to = new UnityEngine.Vector3(-138f, startPos.y + 100f, 0f);
                    tp.duration = (0.5f / this.PlaySpeed);
                    tp.style = UITweener.Style.Once;
                    tp.Reset();
                    // The position is written again after Reset so the slot sits at the front even
                    // before the tween's first update.
                    enmy.localPosition = startPos;
                    tp.enabled = true;
                }
                else
                {
                    enmy.localPosition = startPos;
                    tp = TweenPosition.Begin(enmy.gameObject, (0.5f / this.PlaySpeed), new UnityEngine.Vector3(-138f, startPos.y + 100f, 0f));
                    tp.from = startPos;
                    tp.style = UITweener.Style.Once;
                }

                tr = enmy.GetComponent<TweenRotation>();
                if (tr != null)
                {
                    tr.enabled = false;
                    tr.from = new UnityEngine.Vector3(0f, 0f, 45f);
                    tr.to = new UnityEngine.Vector3(0f, 0f, 0);
                    tr.duration = (0.5f / this.PlaySpeed);
                    tr.Reset();
                    tr.enabled = true;
                }
                else
                {
                    // Begin is given a 45-degree target, but from and to are overwritten right
                    // after, so the spin still ends at 0.
                    tr = TweenRotation.Begin(enmy.gameObject, (0.5f / this.PlaySpeed), UnityEngine.Quaternion.Euler(0f, 0f, 45f));
                    tr.from = new UnityEngine.Vector3(0f, 0f, 45f);
                    tr.to = new UnityEngine.Vector3(0f, 0f, 0);
                }
            }

            yield return new UnityEngine.WaitForSeconds(0.1f / this.PlaySpeed);


            // After a 0.1 s base pause the player untilts to 0 and lands at (60, 93) over 0.15 s
            // base.
            tr = this.PlayerUnit.GetComponent<TweenRotation>();
            if (tr != null)
            {
                tr.enabled = false;
                tr.from = new UnityEngine.Vector3(0f, 0f, -45f);
                tr.to = new UnityEngine.Vector3(0f, 0f, 0f);
                tr.duration = (0.15f / this.PlaySpeed);
                tr.Reset();
                tr.enabled = true;
            }
            else
            {
                // The -45 degree target passed to Begin is replaced by the to value set next, so
                // the rotation ends at 0 here too.
                tr = TweenRotation.Begin(this.PlayerUnit, (0.15f / this.PlaySpeed), UnityEngine.Quaternion.Euler(0, 0, -45f));
                tr.from = new UnityEngine.Vector3(0f, 0f, -45f);
                tr.to = new UnityEngine.Vector3(0f, 0f, 0f);
            }

            tp = this.PlayerUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = new UnityEngine.Vector3(57f, 160f, 0f);
                tp.to = new UnityEngine.Vector3(60f, 93f, 0f);
                tp.duration = (0.15f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.PlayerUnit, (0.15f / this.PlaySpeed), new UnityEngine.Vector3(60f, 93f, 0f));
                tp.from = new UnityEngine.Vector3(57f, 160f, 0f);
                tp.style = UITweener.Style.Once;
            }

            // The closing 0.6 s base wait covers the enemy's 0.5 s flight.
            yield return new UnityEngine.WaitForSeconds(0.6f / this.PlaySpeed);
        }

        /// <summary>
        /// Boss hop: two 0.1 s base moves of (+24, +29) then (+24, -29), each from the boss's
        /// position at that moment. This leaves it 48 units right at its original height, e.g. -160
        /// becomes -112.
        /// </summary>
        private System.Collections.IEnumerator BossIn()
        {
            var pos = this.BossUnit.transform.localPosition;
            pos.x += 24f;
            pos.y += 29f;
            var tp = this.BossUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = this.BossUnit.transform.localPosition;
                tp.to = pos;
                tp.duration = (0.1f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.BossUnit, (0.1f / this.PlaySpeed), pos);
                tp.from = this.BossUnit.transform.localPosition;
                tp.style = UITweener.Style.Once;
            }
            SoundManager.Instance.PlaySE("SE021");

            yield return new UnityEngine.WaitForSeconds(0.1f / this.PlaySpeed);

            // Read after the 0.1 s base wait, when the first hop's 0.1 s tween has run, so the
            // second hop chains from its end point.
            pos = this.BossUnit.transform.localPosition;
            pos.x += 24f;
            pos.y -= 29f;
            tp = this.BossUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = this.BossUnit.transform.localPosition;
                tp.to = pos;
                tp.duration = (0.1f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.BossUnit, (0.1f / this.PlaySpeed), pos);
                tp.from = this.BossUnit.transform.localPosition;
                tp.style = UITweener.Style.Once;
            }

            yield return new UnityEngine.WaitForSeconds(0.1f / this.PlaySpeed);
        }

        /// <summary>
        /// Player recoil: a 5-unit nudge right over 0.05 s base, a pose change from the counter (1
        /// in CharacterAction's order), then a 14-unit rise that PlayerBackAction2 undoes.
        /// </summary>
        private System.Collections.IEnumerator PlayerBackAction()
        {
            var pos = this.PlayerUnit.transform.localPosition;
            pos.x += 5f;
            var tp = this.PlayerUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = this.PlayerUnit.transform.localPosition;
                tp.to = pos;
                tp.duration = (0.05f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.PlayerUnit, (0.05f / this.PlaySpeed), pos);
                tp.from = this.PlayerUnit.transform.localPosition;
                tp.style = UITweener.Style.Once;
            }

            // The pose switches mid-recoil, between the nudge and the rise.
            this.StartCoroutine(this.changeSprite(this.viewShellId));
            this.viewShellId++;

            yield return new UnityEngine.WaitForSeconds(0.1f / this.PlaySpeed);

            pos = this.PlayerUnit.transform.localPosition;
            pos.y += 14f;
            tp = this.PlayerUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = this.PlayerUnit.transform.localPosition;
                tp.to = pos;
                tp.duration = (0.05f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.PlayerUnit, (0.05f / this.PlaySpeed), pos);
                tp.from = this.PlayerUnit.transform.localPosition;
                tp.style = UITweener.Style.Once;
            }

            yield return new UnityEngine.WaitForSeconds(0.1f / this.PlaySpeed);
        }

        /// <summary>
        /// 以下はボス用
        /// </summary>
        private System.Collections.IEnumerator BossIn2()
        {
            // Same two hops as BossIn, but it ends with a one-frame yield instead of a wait, so
            // CharacterAction moves on while the second hop is still running.
            var pos = this.BossUnit.transform.localPosition;
            pos.x += 24f;
            pos.y += 29f;
            var tp = this.BossUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = this.BossUnit.transform.localPosition;
                tp.to = pos;
                tp.duration = (0.1f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.BossUnit, (0.1f / this.PlaySpeed), pos);
                tp.from = this.BossUnit.transform.localPosition;
                tp.style = UITweener.Style.Once;
            }
            SoundManager.Instance.PlaySE("SE021");

            yield return new UnityEngine.WaitForSeconds(0.1f / this.PlaySpeed);

            pos = this.BossUnit.transform.localPosition;
            pos.x += 24f;
            pos.y -= 29f;
            tp = this.BossUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = this.BossUnit.transform.localPosition;
                tp.to = pos;
                tp.duration = (0.1f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.BossUnit, (0.1f / this.PlaySpeed), pos);
                tp.from = this.BossUnit.transform.localPosition;
                tp.style = UITweener.Style.Once;
            }

            yield return null;
        }

        /// <summary>
        /// Drops the player the 14 units PlayerBackAction raised it, over 0.1 s base, and returns
        /// after one frame while the tween continues.
        /// </summary>
        private System.Collections.IEnumerator PlayerBackAction2()
        {
            var pos = this.PlayerUnit.transform.localPosition;
            pos.y -= 14f;
            var tp = this.PlayerUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = this.PlayerUnit.transform.localPosition;
                tp.to = pos;
                tp.duration = (0.1f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.PlayerUnit, (0.1f / this.PlaySpeed), pos);
                tp.from = this.PlayerUnit.transform.localPosition;
                tp.style = UITweener.Style.Once;
            }

            yield return null;
        }

        /// <summary>
        /// 最後はここ
        /// </summary>
        private System.Collections.IEnumerator MoveUnitGo(bool nowBoss, int enmId, int limit)
        {

            // The player takes the next pose (3 when reached through CharacterAction) and walks 45
            // units left over 0.5 s base while the boss or a row of enemies closes in.
            this.StartCoroutine(this.changeSprite(this.viewShellId));
            this.viewShellId++;

            var pos = this.PlayerUnit.transform.localPosition;
            pos.x -= 45f;
            var tp = this.PlayerUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = this.PlayerUnit.transform.localPosition;
                tp.to = pos;
                tp.duration = (0.5f / this.PlaySpeed);
                tp.style = UITweener.Style.Once;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.PlayerUnit, (0.5f / this.PlaySpeed), pos);
                tp.from = this.PlayerUnit.transform.localPosition;
                tp.style = UITweener.Style.Once;
            }

            //ボス
            if (nowBoss)
            {
                // On the boss enemy only the boss moves, to (-30, 66), the same spot
                // SetUnitPosition uses in a boss battle.
                pos = new UnityEngine.Vector3(-30f, 66f, 0f);
                tp = this.BossUnit.GetComponent<TweenPosition>();
                if (tp != null)
                {
                    tp.enabled = false;
                    tp.from = this.BossUnit.transform.localPosition;
                    tp.to = pos;
                    tp.duration = (0.5f / this.PlaySpeed);
                    tp.style = UITweener.Style.Once;
                    tp.Reset();
                    tp.enabled = true;
                }
                else
                {
                    tp = TweenPosition.Begin(this.BossUnit, (0.5f / this.PlaySpeed), pos);
                    tp.from = this.BossUnit.transform.localPosition;
                    tp.style = UITweener.Style.Once;
                }
            }

            //ボス以外
            else
            {
                // enmId becomes the row id 1, 2 or 3 whose members step forward. It is (index + 1)
                // mod 3, shifted by +1, 0 or +2 according to EnemyCount mod 3 when there are more
                // than four enemies, with 0 mapped to 3. Example: 10 enemies at index 2 gives 3
                // mod 3 = 0; 10 mod 3 = 1 leaves it 0, so row 3.
                enmId++;
                enmId = enmId % 3;

                if (this.EnemyCount > 4)
                {
                    var tmp = this.EnemyCount % 3;
                    switch (tmp)
                    {
                        case 0:
                            enmId++;
                            enmId = enmId % 3;
                            break;

                        case 1:
                            enmId = enmId % 3;
                            break;

                        case 2:
                            enmId = enmId + 2;
                            enmId = enmId % 3;
                            break;
                    }
                }

                if (enmId == 0)
                    enmId = 3;

                // Row id gives three members id, id + 3 and id + 6; the first two move the slot of
                // that number and the third reuses slot 0. With row 3 and 10 enemies (limit 7, all
                // visible), slot 3 goes from x 36 to 113, slot 6 from -36 to 36 and slot 0 from
                // -108 to -36, all at y 42.
                for (int i = 0; i < 3; i++)
                {
                    var id = enmId + (i * 3);
                    var ind = id;
                    if (i == 2)
                        ind = 0;


                    // Visibility is checked on the id (1 to 9), not the slot. For example, 3
                    // enemies at index 0 gives row 1 and limit 2, so only id 1 passes and slot 1
                    // moves from (36, -19) to (113, -19).
                    bool vis = EnemyUnitVisCheck(limit, id);
                    if (!vis) continue;

                    var enmy = this.EnemyUnits.transform.FindChild("Enemy" + ind);
                    if (enmy != null)
                    {
                        var us = enmy.GetComponent<UISprite>();
                        var startPos = UnityEngine.Vector3.zero;
                        float toX = 113f;
                        // id is always in 1 to 9, so one case applies. The leading member advances
                        // to the front x of 113 and the others shift 72 units right, keeping their
                        // row's y and depth.
                        switch (id)
                        {
                            case 1:
                            case 4:
                            case 7:
                                startPos.y = -19f;
                                if (i == 0)
                                {
                                    startPos.x = 36f;
                                    toX = 113f;
                                }
                                else
                                {
                                    startPos.x = 36f - (72 * i);
                                    toX = 36f - (72 * (i - 1));
                                }
                                us.depth = 3;
                                break;

                            case 2:
                            case 5:
                            case 8:
                                startPos.y = 9.5f;
                                if (i == 0)
                                {
                                    startPos.x = 80f;
                                    toX = 113f;
                                }
                                else
                                {
                                    startPos.x = 80f - (72 * i);
                                    toX = 80f - (72 * (i - 1));
                                }
                                us.depth = 2;
                                break;

                            case 3:
                            case 6:
                            case 9:
                                startPos.y = 42f;
                                if (i == 0)
                                {
                                    startPos.x = 36f;
                                    toX = 113f;
                                }
                                else
                                {
                                    startPos.x = 36f - (72 * i);
                                    toX = 36f - (72 * (i - 1));
                                }
                                us.depth = 1;
                                break;
                        }

                        tp = enmy.GetComponent<TweenPosition>();
                        if (tp != null)
                        {
                            tp.enabled = false;
                            tp.from = startPos;
                            tp.to = new UnityEngine.Vector3(toX, startPos.y, 0);
                            tp.duration = (0.5f / this.PlaySpeed);
                            tp.style = UITweener.Style.Once;
                            tp.Reset();
                            tp.enabled = true;
                        }
                        else
                        {
                            tp = TweenPosition.Begin(enmy.gameObject, (0.5f / this.PlaySpeed), new UnityEngine.Vector3(toX, startPos.y, 0));
                            tp.from = startPos;
                            tp.style = UITweener.Style.Once;
                        }

                        // Slot 0 is switched on because ResetPosition or StartAction may have left
                        // it hidden or flown off; the other slots keep the state ResetPosition
                        // gave them.
                        if (ind == 0)
                        {
                            enmy.gameObject.SetActive(true);
                        }
                    }
                }



                // A hidden boss slides in from -212 to -160 once fewer than five enemies will
                // remain after this one: limit 5 gives checkFirstVis(4), which is true.
                if (!this.BossUnit.activeSelf)
                {
                    if (this.checkFirstVis(limit - 1))
                    {
                        tp = this.BossUnit.GetComponent<TweenPosition>();
                        if (tp != null)
                        {
                            tp.enabled = false;
                            tp.from = new UnityEngine.Vector3(-212f, 66f, 0f);
                            tp.to = new UnityEngine.Vector3(-160f, 66f, 0f);
                            tp.duration = (0.5f / this.PlaySpeed);
                            tp.style = UITweener.Style.Once;
                            tp.Reset();
                            tp.enabled = true;
                        }
                        else
                        {
                            tp = TweenPosition.Begin(this.BossUnit, (0.5f / this.PlaySpeed), new UnityEngine.Vector3(-160f, 66f, 0f));
                            tp.from = new UnityEngine.Vector3(-212f, 66f, 0f);
                            tp.style = UITweener.Style.Once;
                        }
                        this.BossUnit.SetActive(true);
                    }
                }
            }

            SoundManager.Instance.PlaySE("SE017");
            yield return null;
        }

        /// <summary>
        /// UnitのRootを参照し、ActiveをTrueに出来るタイミングで有効化
        /// </summary>
        private System.Collections.IEnumerator CharacterAction()
        {
            // Each run restarts the pose sequence at 0.
            this.viewShellId = 0;
            int enmId = this.currentEnemyIndex;
            // limit counts enemies after the current one: 10 enemies at index 3 gives 6. It is
            // clamped at 0 if the index reaches past the count.
            int limit = this.EnemyCount - 1 - enmId;
            if (limit < 0) limit = 0;
            // The boss flag is read once so every step of this run agrees on it.
            var nowBoss = this.BossBattle;

            // Slots are laid out and shown before the 0.25 s base pause, so the start tweens begin
            // from those positions.
            this.ResetPosition(nowBoss, enmId, limit);

            yield return new UnityEngine.WaitForSeconds(0.25f / PlaySpeed);

            // Index 0 plays the entrance that slides everything in; later indexes play the leap
            // that knocks the front enemy away.
            if (this.currentEnemyIndex == 0)
                yield return StartCoroutine(this.initStartAction(nowBoss, enmId, limit));
            else
                yield return StartCoroutine(this.StartAction(nowBoss, enmId, limit));

            //こっからボス
            if (nowBoss)
            {
                // Boss runs add a 0.6 s base pause and a boss hop before the player's recoil.
                yield return new UnityEngine.WaitForSeconds(0.6f / PlaySpeed);

                yield return StartCoroutine(this.BossIn());
            }

            yield return StartCoroutine(this.PlayerBackAction());

            if (nowBoss)
                yield return StartCoroutine(this.BossIn2());

            yield return StartCoroutine(this.PlayerBackAction2());

            // Boss runs also add 0.8 s and later 1.0 s base of extra waiting, so the same chain
            // lasts longer.
            if (nowBoss)
                yield return new UnityEngine.WaitForSeconds(0.8f / PlaySpeed);

            yield return new UnityEngine.WaitForSeconds(0.4f / PlaySpeed);

            // Waiting on changeSprite costs one frame; the counter is 2 here, giving the Wait
            // sprite before MoveUnitGo uses pose 3.
            yield return StartCoroutine(this.changeSprite(this.viewShellId));
            this.viewShellId++;

            yield return new UnityEngine.WaitForSeconds(0.45f / PlaySpeed);

            if (nowBoss)
                yield return new UnityEngine.WaitForSeconds(1.0f / PlaySpeed);

            // MoveUnitGo returns after one frame with its 0.5 s tweens still running, and the
            // chain ends there.
            yield return StartCoroutine(this.MoveUnitGo(nowBoss, enmId, limit));
        }

        #endregion

        /// <summary>
        /// アイコンの描画クラス (Summary)
        /// </summary>
        private void DrawIcons()
        {
            // 現在の敵の番号
            int enemyNum = this.currentEnemyIndex;
            // 星の棒の長さを取得
            float stageBar_Length = this.StageGauge.transform.FindChild("Bar").localScale.x;

            // １体描画するのにかかる棒の長さ
            float width = 1.0f;
            // Each enemy owns width = bar length / count of the gauge; with one enemy (or none)
            // width stays 1, so the base becomes half the bar minus 1.
            if (this.EnemyCount > 1)
                width = stageBar_Length / this.EnemyCount;

            // プレイヤーの位置の基準位置を棒の長さから計算
            stageBar_Length /= 2; stageBar_Length -= width;

            // プレイヤーのアイコンの基準位置を決める
            UnityEngine.Vector3 basePos = UnityEngine.Vector3.zero;

            // 敵の数が1じゃなければ・・・
            if (this.EnemyCount > 1)
            {
                // Base x is half the bar minus one width, stepped one width further left per enemy
                // index, less a quarter of the first enemy icon's x scale. Example: bar 400, 4
                // enemies, index 1, icon scale 40 gives 200 - 100 - 100 - 10 = -10.
                basePos.x = stageBar_Length - (width * enemyNum) - (this.EnemyIcon[0].transform.localScale.x / 4);
                basePos.y = this.EnemyIcon[0].transform.localPosition.y;
            }
            else
            {
                basePos.x = stageBar_Length - (width * enemyNum) - (this.BaseEnemyIcon.transform.localScale.x / 4);
                basePos.y = this.BaseEnemyIcon.transform.localPosition.y;
            }

            // 描画すべきアイコンの座標を最終決定
            float scale = 0.0f;
            // Before the last enemy the icon is shifted right by 0.6 of its own x scale (30 gives
            // 18, so -10 becomes 8 in the example). On the last enemy it goes to BaseEnemyIcon's
            // position plus 0.45 of that icon's x scale.
            if ((enemyNum + 1) < this.EnemyCount)
                scale = this.PlayerIcon.transform.localScale.x * 0.6f;
            else
            {
                basePos = this.BaseEnemyIcon.transform.localPosition;
                scale = this.BaseEnemyIcon.transform.localScale.x * 0.45f;
            }

            basePos.x += scale;

            // Menu mode places the icon at once, including the computed y.
            if (this.MenuMode == true)
            {
                this.PlayerIcon.transform.localPosition = basePos;
                return;
            }
            // Otherwise only local x is tweened, over 0.85 s base, so the computed y is not
            // applied on this path.
            iTween.MoveTo(this.PlayerIcon, iTween.Hash("islocal", true, "x", basePos.x, "time", (0.85f / this.PlaySpeed)));
        }

        #region EventMethod

        /// <summary>
        /// Runs when CurrentNum's shrink ends. OldNum takes CurrentNum's text, which is already the
        /// new number, then grows from MaxNum's scale to three times it while fading from alpha 1
        /// to 0. SetLabels restores its alpha and scale on the next refresh.
        /// </summary>
        private void changeNum()
        {
            this.OldNum.GetComponent<UILabel>().text = this.CurrentNum.GetComponent<UILabel>().text;

            var TS = this.OldNum.GetComponent<TweenScale>();
            if (TS != null)
            {
                TS.enabled = false;
                TS.from = this.MaxNum.transform.localScale;
                TS.to = this.MaxNum.transform.localScale * 3;
                TS.Reset();
                TS.enabled = true;
            }
            else
            {
                TS = TweenScale.Begin(this.OldNum, (0.3f / this.PlaySpeed), this.MaxNum.transform.localScale * 3);
                TS.from = this.MaxNum.transform.localScale;
            }

            // Both tweens here get the 0.3 s base duration only when Begin creates them; existing
            // components keep their configured durations.
            var TA = this.OldNum.GetComponent<TweenAlpha>();
            if (TA != null)
            {
                TA.enabled = false;
                TA.from = 1;
                TA.to = 0;
                TA.Reset();
                TA.enabled = true;
            }
            else
            {
                TA = TweenAlpha.Begin(this.OldNum, (0.3f / this.PlaySpeed), 0);
                TA.from = 1;
            }
        }

        #endregion

        #region 初期表示

        /// <summary>
        /// Menu layout: every object is placed directly and given a ping-pong bob, with no
        /// coroutine timing.
        /// </summary>
        private void SetUnitPosition()
        {
            int enm_id = 0;
            // limit is the number of enemies after the current one, clamped at 0; enm_id is reused
            // below as the slot index.
            int limit = this.currentEnemyIndex;
            limit = this.EnemyCount - 1 - limit;
            if (limit < 0) limit = 0;
            var Boss = this.BossBattle;


            // Pose 3 (the Attack sprite) is shown; viewShellId is left as it is.
            this.StartCoroutine(this.changeSprite(3));

            this.PlayerUnit.transform.localPosition = new UnityEngine.Vector3(42f, 93f, 0);

            if (Boss)
            {
                this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-30f, 66f, 0);
            }
            else
            {
                if (limit < 6)
                    this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-160f, 66f, 0);
                else
                    this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-260f, 66f, 0);
            }

            // The player bobs between x 20 and 35 in a PingPong tween of 0.5 s base, so the
            // placement above holds only until the tween's first update.
            var tp = this.PlayerUnit.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.from = new UnityEngine.Vector3(20f, 93f, 0);
                tp.to = new UnityEngine.Vector3(35f, 93f, 0);
                tp.duration = 0.5f / this.PlaySpeed;
                tp.style = UITweener.Style.PingPong;
                tp.Reset();
                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(this.PlayerUnit, 0.5f / this.PlaySpeed, new UnityEngine.Vector3(35f, 93f, 0));
                tp.from = new UnityEngine.Vector3(20f, 93f, 0);
                tp.style = UITweener.Style.PingPong;
            }

            var num = this.EnemyUnits.transform.childCount;
            for (enm_id = 0; enm_id < num; enm_id++)
            {
                enm_id = 0;
                UISprite us;
                for (; enm_id < 7; enm_id++)
                {
                    var unit = this.EnemyUnits.transform.FindChild("Enemy" + enm_id);
                    var position = UnityEngine.Vector3.zero;
                    us = unit.GetComponent<UISprite>();
                    // Same slot layout and depths as ResetPosition.
                    switch (enm_id)
                    {
                        case 0:
                            us.depth = 10;
                            position.x = 113f;
                            position.y = 9.5f;
                            break;
                        case 1:
                            us.depth = 3;
                            position.x = 36f;
                            position.y = -19f;
                            break;
                        case 2:
                            us.depth = 2;
                            position.x = 80f;
                            position.y = 9.5f;
                            break;
                        case 3:
                            us.depth = 1;
                            position.x = 36f;
                            position.y = 42f;
                            break;
                        case 4:
                            us.depth = 3;
                            position.x = -36f;
                            position.y = -19f;
                            break;
                        case 5:
                            us.depth = 2;
                            position.x = 8f;
                            position.y = 9.5f;
                            break;
                        case 6:
                            us.depth = 1;
                            position.x = -36f;
                            position.y = 42f;
                            break;
                        default:
                            break;
                    }

                    unit.localPosition = position;

                    // In a boss battle every enemy slot is hidden and only the boss is shown.
                    if (Boss)
                        unit.gameObject.SetActive(false);
                    else
                    {
                        // Slot 0 stands at the front and bobs 15 units right of it with a 0.5 s
                        // base PingPong.
                        if (enm_id == 0)
                        {
                            unit.gameObject.SetActive(true);

                            tp = unit.GetComponent<TweenPosition>();
                            if (tp != null)
                            {
                                tp.enabled = false;
                                tp.from = position;
                                tp.to = new UnityEngine.Vector3(position.x + 15, position.y, position.z);
                                tp.duration = 0.5f / this.PlaySpeed;
                                tp.style = UITweener.Style.PingPong;
                                tp.Reset();
                                tp.enabled = true;
                            }
                            else
                            {
                                tp = TweenPosition.Begin(unit.gameObject, 0.5f / this.PlaySpeed, new UnityEngine.Vector3(position.x + 15, position.y, position.z));
                                tp.from = position;
                                tp.style = UITweener.Style.PingPong;
                            }
                        }
                        else
                        {
                            // With one enemy left after this one no queue slot shows. Otherwise
                            // visibility uses limit - 1: 10 enemies at index 6 gives limit 3, so
                            // check(2, i) lets slots 2 and 3 appear.
                            if (limit == 1)
                            {
                                unit.gameObject.SetActive(false);
                                continue;
                            }
                            bool vis = EnemyUnitVisCheck(limit - 1, enm_id);
                            unit.gameObject.SetActive(vis);
                        }
                    }

                }

                us = this.BossUnit.GetComponent<UISprite>();
                us.depth = 2;

                // A boss battle bobs the boss between x -30 and -15.
                if (Boss)
                {
                    this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-30, 66, 0);
                    tp = this.BossUnit.GetComponent<TweenPosition>();
                    if (tp != null)
                    {
                        tp.enabled = false;
                        tp.from = new UnityEngine.Vector3(-30, 66, 0);
                        tp.to = new UnityEngine.Vector3(-15, 66, 0);
                        tp.duration = 0.5f / this.PlaySpeed;
                        tp.style = UITweener.Style.PingPong;
                        tp.Reset();
                        tp.enabled = true;
                    }
                    else
                    {
                        tp = TweenPosition.Begin(this.BossUnit, 0.5f / this.PlaySpeed, new UnityEngine.Vector3(-15, 66, 0));
                        tp.from = new UnityEngine.Vector3(-30, 66, 0);
                        tp.style = UITweener.Style.PingPong;
                    }

                    this.BossUnit.SetActive(true);
                }
                else
                {
                    // Otherwise the boss shows at -160 when checkFirstVis(limit - 1) holds (limit
                    // 5 gives 4, which is under 5), and is parked hidden at -232 when it does not.
                    if (checkFirstVis(limit - 1))
                    {
                        this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-160f, 66f, 0);
                        this.BossUnit.SetActive(true);

                    }
                    else
                    {
                        this.BossUnit.transform.localPosition = new UnityEngine.Vector3(-232f, 66f, 0);
                        this.BossUnit.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// [EnemyUnita0～a10], <br />[Enemy1～Enemy9]
        /// </summary>
        private bool EnemyUnitVisCheck(int limit, int ind)
        {
            // Decides whether slot or row id ind is shown when limit enemies follow the current
            // one. With fewer than 3 enemies in total, none show at limit 0, only 1 at limit 1,
            // and all beyond. With exactly 3, none show at 0, only 2 at 1, 1 and 2 at 2, and all
            // beyond.
            bool value = true;
            if (this.EnemyCount < 3)
            {
                switch (limit)
                {
                    case 0:
                        value = false;
                        break;
                    case 1:
                        if (ind != 1) value = false;
                        break;
                    default:
                        break;
                }
            }
            else if (this.EnemyCount == 3)
            {
                switch (limit)
                {
                    case 0:
                        value = false;
                        break;
                    case 1:
                        if (ind != 2) value = false;
                        break;
                    case 2:
                        if (ind > 2) value = false;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // With more than 3, limits 1 to 6 pass exactly limit ids: 3; 2 and 3; 1 to 3; 1 to
                // 3 and 6; 1 to 3, 5 and 6; 1 to 6. Limit 0 still passes id 3, while limit 7 or
                // more, or a negative limit, falls to default and passes every id.
                switch (limit)
                {
                    case 0:
                        if (ind != 3) value = false;
                        break;
                    case 1:
                        if (ind == 1 || ind == 2 || ind > 3) value = false;
                        break;
                    case 2:
                        if (ind == 1 || ind > 3) value = false;
                        break;
                    case 3:
                        if (ind > 3) value = false;
                        break;
                    case 4:
                        if (ind == 4 || ind == 5 || ind > 6) value = false;
                        break;
                    case 5:
                        if (ind == 4 || ind > 6) value = false;
                        break;
                    case 6:
                        if (ind > 6) value = false;
                        break;
                    default:
                        break;
                }
            }
            return value;
        }

        /// <summary>
        /// 始めから表示されているUnita0か否か
        /// </summary>
        private bool checkFirstVis(int limit)
        {
            // True when fewer than five enemies follow. Callers pass limit or limit - 1, and a
            // negative value such as -1 also returns true.
            if (limit < 5)
            {
                return true;
            }
            return false;
        }




        #endregion
        #endregion
    }
}
