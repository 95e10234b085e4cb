/*
 * A floating label that sums damage updates and pops in size on each one, then drifts upward,
 * fades and destroys itself, keeping the largest total in the battle's history.
 */
using UnityEngine;

namespace C.TutorialBattle.ViewModel
{
	public class TotalDamageText : drataLorBehaviour
	{
		public float totalDamageCountTime = 0.0f;
		public float totalDamagePositionY = 0.0f;
		public int totalDamage = 0;

		public Vector3 basePosition;
		public NewQuestBattle.Model.QuestBattle battle;

		public void Init(Transform parentTransform)
		{
			battle = NewQuestBattle.Model.QuestBattle.GetInstance ();			
			basePosition = parentTransform.localPosition;
			// The label becomes a sibling of the given transform and starts 10 units above it in
			// the shared parent's space.
			transform.parent = parentTransform.parent;
			totalDamagePositionY += 10;
			transform.localPosition = new Vector3(basePosition.x, basePosition.y + totalDamagePositionY, -500);
		}

		public void Appear(int update, float time)
		{
			// Updates accumulate: -120 then -80 shows -200. Resetting the timer restarts the
			// drift, fade and 3 second lifetime on every hit.
			totalDamage += update;
			totalDamageCountTime = 0;
			GetComponent<UILabel>().color = new Color(1.0f, 0.43f, 0.04f, 1.0f);
			GetComponent<UILabel>().text = totalDamage.ToString();
			// The label snaps to scale 20 and tweens to 40 over 0.1 seconds to give a pop.
			transform.localScale = new Vector3(20.0f, 20.0f, 1.0f);
			iTween.ScaleTo(gameObject, iTween.Hash("x", 40, "y", 40, "islocal", true, "time", 0.1f, "easetype", iTween.EaseType.linear));

		}

		public override void OnUpdate()
		{
			// Only totals of zero or below drift and expire; a positive total stays in place.
			if (totalDamage <= 0) {
				onUpdateTotalTotalToughnessText();
			}
		}

		private void onUpdateTotalTotalToughnessText()
		{
			totalDamageCountTime += Time.deltaTime;
			totalDamagePositionY += 15 * Time.deltaTime;
			transform.localPosition = new Vector3(basePosition.x, basePosition.y + totalDamagePositionY, -510);

			// 2秒たったらだんだん透明に近づけていく
			if (totalDamageCountTime >= 2) {
				UILabel label = GetComponent<UILabel>();
				if (label != null) {
					Vector4 color = label.color;
					if (color.w >= 0) {
						label.color = new Color(color.x, color.y, color.z, color.w - 1 * Time.deltaTime);
					}
				}
			}
			// 3秒たったら消滅
			if (totalDamageCountTime >= 3) {
				totalDamageCountTime = 0;
				totalDamagePositionY = 0;
				// Stores the positive magnitude: a -200 total replaces a recorded 150 with 200.
				// The update happens only if the key already exists.
				if (this.battle != null && this.battle.userQuestHistory != null && this.battle.userQuestHistory.ContainsKey("max_battle_damage") && this.battle.userQuestHistory["max_battle_damage"] < totalDamage * -1) {
					this.battle.userQuestHistory["max_battle_damage"] = totalDamage * -1;
				}
				Destroy(gameObject);
			}
		}
	}
}
