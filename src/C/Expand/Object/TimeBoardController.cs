/*
 * Drives a countdown board that shows the time left until a goal moment as hours, minutes and
 * optional seconds digits. Init must run first: it builds the digits table from the fourteen
 * public digit fields, shows or hides the seconds column and picks the refresh interval. AfterInit
 * then starts the UpdateView coroutine. At each interval that coroutine splits the remaining time
 * into characters with GetLetters and passes each position to SwapLetters. SwapLetters keeps a
 * FRONT and a BACK label per position, and when a digit changes it slides the old digit down while
 * the new one drops in from above.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Utility;

namespace C.Expand.Object
{
    public class TimeBoardController : drataLorBehaviour
    {
        /// <summary>
        /// Second index of digits: FRONT holds the digit on display and BACK the digit being
        /// animated away; NUM sizes the array.
        /// </summary>
        public enum Order
        {
            FRONT,
            BACK,
            NUM,
        }

        /// <summary>
        /// First index of digits and also the index into the array from GetLetters, so this order
        /// must match its three hour, two minute and two second characters.
        /// </summary>
        public enum FacePosition
        {
            HOUR_HUNDRED,
            HOUR_TEN,
            HOUR_ONE,
            MINUTE_TEN,
            MINUTE_ONE,
            SECOND_TEN,
            SECOND_ONE,
            NUM,
        }

        public GameObject frontHourHundred;
        public GameObject frontHourTen;
        public GameObject frontHourOne;
        public GameObject frontMinuteTen;
        public GameObject frontMinuteOne;
        public GameObject frontSecondTen;
        public GameObject frontSecondOne;

        public GameObject backHourHundred;
        public GameObject backHourTen;
        public GameObject backHourOne;
        public GameObject backMinuteTen;
        public GameObject backMinuteOne;
        public GameObject backSecondTen;
        public GameObject backSecondOne;

        /// <summary>
        /// Indexed as [FacePosition, Order] and filled only by Init, so SwapLetters and UpdateView
        /// need Init to have run.
        /// </summary>
        public GameObject[,] digits;

        public GameObject hourObject;
        public GameObject minuteObject;
        public GameObject secondObject;

        public GameObject hourLabel;
        public GameObject minuteLabel;
        public GameObject secondLabel;

        DateTime goalTime;

        bool displaySecondLetter;

        /// <summary>
        /// Seconds between redraws. Init sets 0.5 when seconds are shown and 30 when they are
        /// hidden, so a minute change can then reach the screen up to 30 seconds late.
        /// </summary>
        float updateIntervalSecond = 0.5f;

        public void Init(DateTime goal, bool displaySecond)
        {
            goalTime = goal;
            displaySecondLetter = displaySecond;

            digits = new GameObject[(int)FacePosition.NUM, (int)Order.NUM];
            digits[(int)FacePosition.HOUR_HUNDRED, (int)Order.FRONT] = frontHourHundred;
            digits[(int)FacePosition.HOUR_HUNDRED, (int)Order.BACK] = backHourHundred;
            digits[(int)FacePosition.HOUR_TEN, (int)Order.FRONT] = frontHourTen;
            digits[(int)FacePosition.HOUR_TEN, (int)Order.BACK] = backHourTen;
            digits[(int)FacePosition.HOUR_ONE, (int)Order.FRONT] = frontHourOne;
            digits[(int)FacePosition.HOUR_ONE, (int)Order.BACK] = backHourOne;
            digits[(int)FacePosition.MINUTE_TEN, (int)Order.FRONT] = frontMinuteTen;
            digits[(int)FacePosition.MINUTE_TEN, (int)Order.BACK] = backMinuteTen;
            digits[(int)FacePosition.MINUTE_ONE, (int)Order.FRONT] = frontMinuteOne;
            digits[(int)FacePosition.MINUTE_ONE, (int)Order.BACK] = backMinuteOne;
            digits[(int)FacePosition.SECOND_TEN, (int)Order.FRONT] = frontSecondTen;
            digits[(int)FacePosition.SECOND_TEN, (int)Order.BACK] = backSecondTen;
            digits[(int)FacePosition.SECOND_ONE, (int)Order.FRONT] = frontSecondOne;
            digits[(int)FacePosition.SECOND_ONE, (int)Order.BACK] = backSecondOne;

            // Both the FRONT and BACK objects of the two seconds positions are toggled together
            // with the seconds label, and UpdateView skips those positions when they are hidden.
            if (!displaySecondLetter)
            {
                digits[(int)FacePosition.SECOND_TEN, (int)Order.FRONT].SetActive(false);
                digits[(int)FacePosition.SECOND_TEN, (int)Order.BACK].SetActive(false);
                digits[(int)FacePosition.SECOND_ONE, (int)Order.FRONT].SetActive(false);
                digits[(int)FacePosition.SECOND_ONE, (int)Order.BACK].SetActive(false);

                secondLabel.SetActive(false);

                updateIntervalSecond = 30.0f;
            }
            else
            {
                digits[(int)FacePosition.SECOND_TEN, (int)Order.FRONT].SetActive(true);
                digits[(int)FacePosition.SECOND_TEN, (int)Order.BACK].SetActive(true);
                digits[(int)FacePosition.SECOND_ONE, (int)Order.FRONT].SetActive(true);
                digits[(int)FacePosition.SECOND_ONE, (int)Order.BACK].SetActive(true);

                secondLabel.SetActive(true);

                updateIntervalSecond = 0.5f;
            }
        }

        /// <summary>
        /// Measured against the local clock; it turns zero or negative once the goal has passed,
        /// which ends UpdateView's loop.
        /// </summary>
        public TimeSpan GetRemainTime()
        {
            return goalTime - DateTime.Now;
        }

        public char[] GetLetters(TimeSpan remainTime)
        {
            // Hours come from TotalHours, so whole days fold into the hour count, while minutes
            // and seconds use the component parts. Example: 1 day 2 h 3 min 4 s gives TotalHours
            // 26.05, floored to 26, then "026", "03" and "04", giving the letters 0 2 6 0 3 0 4.
            int hourNum = (int)(System.Math.Floor(remainTime.TotalHours));
            int minuteNum = remainTime.Minutes;
            int secondNum = remainTime.Seconds;

            // D3 and D2 pad with leading zeros to at least three and two digits.
            string hour = String.Format("{0:D3}", hourNum);
            string minute = String.Format("{0:D2}", minuteNum);
            string second = String.Format("{0:D2}", secondNum);

            int letterNum = hour.Length + minute.Length + second.Length;
            char[] letters = new char[letterNum];

            int index = 0;
            for (int i = 0; i < hour.Length; ++i)
            {
                letters[index++] = hour[i];
            }
            for (int i = 0; i < minute.Length; ++i)
            {
                letters[index++] = minute[i];
            }
            for (int i = 0; i < second.Length; ++i)
            {
                letters[index++] = second[i];
            }

            return letters;
        }

        public void SwapLetters(FacePosition facePos, char[] letters)
        {
            // 桁数不足時は変更しない.
            if ((int)facePos >= letters.Length)
            {
                return;
            }

            char goalLetter = letters[(int)facePos];

            // 既存のFRONTのオブジェクトに対し, 数字の更新チェックを行う.
            GameObject frontLetterObject = digits[(int)facePos, (int)Order.FRONT];
            if (frontLetterObject == null)
            {
                return;
            }
            UILabel frontLabel = frontLetterObject.GetComponent<UILabel>();
            if (frontLabel == null)
            {
                return;
            }
            // Only the first character of the current FRONT text is compared. A missing object or
            // UILabel on either side makes the call a silent no-op.
            string frontText = frontLabel.text;

            // 数字に変更がなければ抜ける。
            if (frontText[0] == goalLetter)
            {
                return;
            }

            // BACKのオブジェクトを操作し, 次の数字の定位置に合わせる.
            GameObject backLetterObject = digits[(int)facePos, (int)Order.BACK];
            if (backLetterObject == null)
            {
                return;
            }
            UILabel backLabel = backLetterObject.GetComponent<UILabel>();
            if (backLabel == null)
            {
                return;
            }
            // BACK takes over the old digit before FRONT is overwritten, so the pair now holds the
            // old value and the new value.
            backLabel.text = frontLabel.text;

            // 数字を更新.
            frontLabel.text = goalLetter.ToString();

            // BACKのオブジェクトを所定の位置に設定.
            backLetterObject.transform.localPosition = frontLetterObject.transform.localPosition;

            // BACKを有効化.
            backLetterObject.SetActive(true);

            // 数字を入れ替えるアクション。
            Vector3 actionVec = new Vector3(0.0f, 1.0f, 0.0f);
            // BACK now sits exactly where FRONT was, and FRONT is lifted one unit so that it can
            // fall back into that spot.
            frontLetterObject.transform.localPosition += actionVec;

            // Both tweens last 0.2 s. FRONT, carrying the new digit, returns to its original
            // place, which is still stored as BACK's position. BACK, carrying the old digit,
            // slides one unit below that place and stays active there.
            TweenPosition frontTween = TweenPosition.Begin(frontLetterObject, 0.2f, backLetterObject.transform.localPosition);
            frontTween = TweenPosition.Begin(backLetterObject, 0.2f, backLetterObject.transform.localPosition - actionVec);
        }

		/// <summary>
		/// Runs until the remaining time is zero or negative, redrawing every updateIntervalSecond.
		/// The seconds positions are updated only when they are shown, and nothing further is drawn
		/// after the loop ends.
		/// </summary>
		public IEnumerator UpdateView()
		{
			TimeSpan remainTime = GetRemainTime();

			while (remainTime.TotalSeconds > 0.0)
			{
				// 残り時間を数字の文字に分解.
				char[] letters = GetLetters(remainTime);

				if(displaySecondLetter)
				{
					SwapLetters(FacePosition.SECOND_ONE, letters);
					SwapLetters(FacePosition.SECOND_TEN, letters);
				}
				SwapLetters(FacePosition.MINUTE_ONE, letters);
				SwapLetters(FacePosition.MINUTE_TEN, letters);
				SwapLetters(FacePosition.HOUR_ONE, letters);
				SwapLetters(FacePosition.HOUR_TEN, letters);
				SwapLetters(FacePosition.HOUR_HUNDRED, letters);

				yield return new WaitForSeconds(updateIntervalSecond);

				// The time is read again after each wait, so the display follows the clock instead
				// of adding up intervals.
				remainTime = GetRemainTime();
			}

            yield return null;
		}

        /// <summary>
        /// The coroutine is started through G.Instance rather than through this component, so its
        /// run is tied to that object; Init must already have been called.
        /// </summary>
        public override void AfterInit()
		{
			G.Instance.StartCoroutine(UpdateView());
		}
	}
}
