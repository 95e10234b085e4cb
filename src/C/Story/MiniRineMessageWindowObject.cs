/*
 * Runs a story message window made of a small character sprite, a speech bubble, a typing label
 * and an icon. Init stores the text and records positions where the reveal jumps ahead.
 * StartAnimation then lets OnUpdate reveal the text step by step, and a click either shows it all
 * or ends the animation. Coroutine-returning methods slide the window with linear iTween moves and
 * optional character hops. They also open or close the bubble by tweening its y scale, shifting
 * bubble, label and icon down by an amount tied to the character's size.
 */
namespace C.Story
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class MiniRineMessageWindowObject : drataLorBehaviour
    {
        public GameObject MiniRine;
        public GameObject Message;
        public GameObject Fukidashi;
        public GameObject StoryIcon;
        public bool OnMessageAnimation;
        public float UpdateMessageInterval = 0.05f;
        private int textLength;
        private int textIndex;
        private float timer;
        private string messageText;
        private float fukidashiTime = 1.2f;
        private float moveTime = 1f;
        /// <summary>
        /// Last factor passed to ChangeRineSize; minusYPosition reads it.
        /// </summary>
        private float sizeRate = 1f;
        /// <summary>
        /// Set once Init has prepared text and cleared when the bubble closes. OnUpdate types only
        /// while both this and OnMessageAnimation are true.
        /// </summary>
        private bool shouldInit;
        /// <summary>
        /// Start positions of the '[' segments in messageText, built by setUpRenderTextColorList
        /// and read in order by updateMessage.
        /// </summary>
        private List<int> messageTextInfos;
        /// <summary>
        /// Holds the hop's start y, height and speed between Jump and its iTween completion
        /// callbacks.
        /// </summary>
        private Dictionary<string, object> jumpCallBackData = new Dictionary<string, object>();

        /// <summary>
        /// While letters are still being revealed, a click shows the whole text. Once all is shown,
        /// or animation is off, a click ends the animation.
        /// </summary>
        private void onClick(GameObject go)
        {
            if (this.MessageLabel.text.Length < this.messageText.Length && this.OnMessageAnimation)
            {
                this.SkipAnimation();
            }
            else
            {
                this.EndAnimation();
            }
        }

        private void changeOffset(GameObject go)
        {
            Vector3 localPosition = go.transform.localPosition;
            // Shifts down by minusYPosition; resetOffset adds the same amount back.
            go.transform.localPosition = new Vector3(localPosition.x, localPosition.y - this.minusYPosition, localPosition.z);
        }

        public Color ChangeTextColor(Color color)
        {
            return (this.MessageLabel.color = color);
        }

        /// <summary>
        /// Multiplies the current scale rather than setting it, so calls compound. For example, 0.5
        /// twice leaves the character at a quarter of its first size, while sizeRate holds only
        /// 0.5.
        /// </summary>
        public void ChangeRineSize(float size)
        {
            this.sizeRate = size;
            Vector3 localScale = this.MiniRine.transform.localScale;
            this.MiniRine.transform.localScale = new Vector3(localScale.x * this.sizeRate, localScale.y * this.sizeRate, localScale.z);
        }

        public void ChangeRineSprite(string spriteName)
        {
            this.MiniRine.GetComponent<UISprite>().spriteName = spriteName;
        }

        public Coroutine CloseFukidashi()
        {
            return base.StartCoroutine(this.closeFukidashi());
        }

        /// <summary>
        /// Hides the icon, makes the label transparent and squashes the bubble's y scale to 0.
        /// After fukidashiTime it undoes the offsets openFukidashi applied and clears the text.
        /// Clearing shouldInit stops typing until Init runs again.
        /// </summary>
        private IEnumerator closeFukidashi()
        {
            this.StoryIcon.GetComponent<MeshRenderer>().enabled = false;
            this.StoryIcon.GetComponent<SsSprite>().enabled = false;
            this.StoryIcon.SetActive(false);
            this.OnMessageAnimation = false;
            this.MessageLabel.alpha = 0f;
            iTween.ScaleTo(this.Fukidashi, iTween.Hash(new object[] { "y", 0, "time", this.fukidashiTime }));
            yield return new WaitForSeconds(this.fukidashiTime);
            this.resetOffset(this.Fukidashi);
            this.resetOffset(this.Message);
            this.resetOffset(this.StoryIcon);
            this.shouldInit = false;
            this.messageText = string.Empty;
            this.MessageLabel.text = string.Empty;
            yield return null;
        }

        /// <summary>
        /// Resets the segment cursor and stops typing; the label keeps whatever text it already
        /// shows.
        /// </summary>
        public void EndAnimation()
        {
            this.textIndex = 0;
            this.OnMessageAnimation = false;
        }

        public void Awake()
        {
            this.SetButtonEvent(base.gameObject, "OnClick", base.gameObject, "onClick", false);
        }

        /// <summary>
        /// Must run before StartAnimation. It stores the text, scales the label by size on x and y,
        /// and clears the label. Through setUpRenderTextColorList it records jump positions and
        /// sets shouldInit. A null text throws before anything changes.
        /// </summary>
        public void Init(string messageText, int size, float interval)
        {
            if (messageText == null)
            {
                throw new ArgumentNullException("messageText");
            }
            base.gameObject.GetComponent<BoxCollider>().enabled = true;
            float num = size;
            this.UpdateMessageInterval = interval;
            this.Message.transform.localScale = new Vector3(num, num, 1f);
            this.messageText = messageText;
            this.MessageLabel.text = string.Empty;
            this.setUpRenderTextColorList();
        }

        public void Jump()
        {
            this.Jump(10f, 0.1f);
        }

        /// <summary>
        /// JumpMoveCallBack brings the character back down after the hop up. StartY is recorded
        /// only when none is stored, so a hop started before the last one finished still returns to
        /// the first baseline. JumpEndCallBack removes it.
        /// </summary>
        public void Jump(float height, float speed)
        {
            GameObject target = this.MiniRine;
            if (!this.jumpCallBackData.ContainsKey("StartY"))
            {
                this.jumpCallBackData["StartY"] = target.transform.localPosition.y;
            }
            this.jumpCallBackData["Height"] = height;
            this.jumpCallBackData["Speed"] = speed;
            iTween.MoveTo(target, iTween.Hash(new object[] { "y", height, "easeType", iTween.EaseType.linear, "islocal", true, "time", speed, "oncompletetarget", base.gameObject, "oncomplete", "JumpMoveCallBack" }));
        }

        public void JumpMoveCallBack()
        {
            // With "islocal" set, "y" is an absolute local coordinate, so this lands back at the
            // y recorded when the hop started.
            iTween.MoveTo(this.MiniRine, iTween.Hash(new object[] { "y", (float) this.jumpCallBackData["StartY"], "easeType", iTween.EaseType.linear, "islocal", true, "time", (float) this.jumpCallBackData["Speed"], "oncompletetarget", base.gameObject, "oncomplete", "JumpEndCallBack" }));
        }

        private void JumpEndCallBack()
        {
            this.jumpCallBackData.Remove("StartY");
        }

        public Coroutine MoveOutLeft(float plusTime, bool isJump)
        {
            return base.StartCoroutine(this.moveOutLeft(plusTime, isJump));
        }

        public Coroutine MoveOutLeft()
        {
            return base.StartCoroutine(this.moveOutLeft(0f, true));
        }

        /// <summary>
        /// Slides the window to local x -237, with two 10-unit hops of 0.3 s each way when isJump
        /// is set. plusTime lengthens the slide.
        /// </summary>
        private IEnumerator moveOutLeft(float plusTime, bool isJump)
        {
            yield return base.StartCoroutine(this.MoveToPoint(isJump, new Vector2(-237f, 0f), this.moveTime + plusTime, 10f, 0.3f, 2));
        }

        private void moveGo(GameObject go, Vector2 diff, float time)
        {
            this.moveGo(go, diff, time, true);
        }

        /// <summary>
        /// diff is subtracted, so diff = old position minus target lands on the target. With
        /// isTween false the object is placed at once.
        /// </summary>
        private void moveGo(GameObject go, Vector2 diff, float time, bool isTween)
        {
            Vector3 localPosition = go.transform.localPosition;
            Vector3 position = new Vector3(localPosition.x - diff.x, localPosition.y - diff.y, localPosition.z);
            if (isTween)
            {
                iTween.MoveTo(go, iTween.Hash(new object[] { "position", position, "time", time, "islocal", true }));
            }
            else
            {
                go.transform.localPosition = position;
            }
        }

        public Coroutine MoveRine(Vector3 localPosition)
        {
            return base.StartCoroutine(this._MoveRine(localPosition));
        }

        /// <summary>
        /// diff is the character's offset from the target; moving from (100, 20) to (40, 20) gives
        /// diff (60, 0). The character and bubble tween over 0.5 s, while the label and icon are
        /// placed at once.
        /// </summary>
        private IEnumerator _MoveRine(Vector3 localPosition)
        {
            Vector3 rineBeforePosition = this.MiniRine.transform.localPosition;
            Vector2 diff = new Vector2(rineBeforePosition.x - localPosition.x, rineBeforePosition.y - localPosition.y);
            float time = 0.5f;
            this.moveGo(this.MiniRine, diff, time);
            this.moveGo(this.Fukidashi, diff, time);
            this.moveGo(this.Message, diff, time, false);
            this.moveGo(this.StoryIcon, diff, time, false);
            yield return new WaitForSeconds(time);
        }

        public IEnumerator MoveToCenter()
        {
            return this.MoveToCenter(true);
        }

        public IEnumerator MoveToCenter(bool jump)
        {
            iTween.Stop(base.gameObject, "move");
            this.SetFirstPosition();
            // This waits until the position set above takes effect, since an iTween still running
            // may keep moving the object. Running move tweens are stopped and the position is set
            // again each frame until it holds.
            while (base.transform.localPosition != new Vector3(237f, 0f, -100f))
            {
                this.SetFirstPosition();
                yield return null;
            }
            // Then slides from the start point to the local origin with two hops over moveTime.
            yield return base.StartCoroutine(this.MoveToPoint(jump, new Vector2(0f, 0f), this.moveTime, 10f, 0.3f, 2));
        }

        /// <summary>
        /// Starts the window's linear slide to xy and, when hopping, spaces jumpNum hops evenly.
        /// Each hop lasts 2 × speed, and the waits add up to time. For example, with time 2, speed
        /// 0.3 and jumpNum 2, waitTime = (2 − 1.2) / 3 ≈ 0.267. Each loop then waits ≈ 0.867, and
        /// the final wait brings the total to 2 s.
        /// </summary>
        public IEnumerator MoveToPoint(bool isJump, Vector2 xy, float time, float jumpHeight, float jumpSpeed, int jumpNum)
        {
            iTween.MoveTo(base.gameObject, iTween.Hash(new object[] { "x", xy.x, "y", xy.y, "time", time, "islocal", true, "easeType", iTween.EaseType.linear }));
            if (isJump)
            {
                float speed = jumpSpeed;
                int moveWaitNum = jumpNum + 1;
                float waitTime = (time - ((speed * 2f) * jumpNum)) / ((float) moveWaitNum);
                for (int i = 0; i < jumpNum; i++)
                {
                    this.Jump(jumpHeight, speed);
                    yield return new WaitForSeconds(waitTime + (speed * 2f));
                }
                yield return new WaitForSeconds(waitTime);
            }
            else
            {
                yield return new WaitForSeconds(time);
            }
        }

        public Coroutine OpenFukidashi()
        {
            return base.StartCoroutine(this.openFukidashi());
        }

        /// <summary>
        /// Shifts bubble, label and icon down, flattens the bubble to y scale 0 while keeping x and
        /// z, then grows it back to y 100 over fukidashiTime.
        /// </summary>
        private IEnumerator openFukidashi()
        {
            this.changeOffset(this.Fukidashi);
            this.changeOffset(this.Message);
            this.changeOffset(this.StoryIcon);
            this.Fukidashi.transform.localScale = new Vector3(this.fukidashiScale.x, 0f, this.fukidashiScale.z);
            iTween.ScaleTo(this.Fukidashi, iTween.Hash(new object[] { "y", 100, "time", this.fukidashiTime }));
            yield return new WaitForSeconds(this.fukidashiTime);
        }

        public override void OnUpdate()
        {
            if (this.OnMessageAnimation && this.shouldInit)
            {
                this.updateMessage();
            }
        }

        private void resetOffset(GameObject go)
        {
            Vector3 localPosition = go.transform.localPosition;
            go.transform.localPosition = new Vector3(localPosition.x, localPosition.y + this.minusYPosition, localPosition.z);
        }

        public void SetFirstPosition()
        {
            // Start point used by MoveToCenter; its wait loop compares against these exact
            // coordinates.
            base.transform.localPosition = new Vector3(237f, 0f, -100f);
        }

        public void SetStoryIcon()
        {
            this.StoryIcon.SetActive(true);
            this.StoryIcon.GetComponent<MeshRenderer>().enabled = true;
            this.StoryIcon.GetComponent<SsSprite>().enabled = true;
        }

        /// <summary>
        /// Splits the text on '[' and records where each piece, with its '[' put back, first
        /// occurs. For "ab[xy]cd[z]e", the pieces "xy]cd" and "z]e" give positions 2 and 8, while
        /// "ab" has no match. A repeated piece finds the same first position, so the Contains check
        /// keeps each position once.
        /// </summary>
        private void setUpRenderTextColorList()
        {
            char[] separator = new char[] { '[' };
            List<int> item = new List<int>();
            this.messageTextInfos = new List<int>();
            string[] strArray = this.messageText.Split(separator);
            for (int i = 0; i < strArray.Length; i++)
            {
                int foundIndex = this.messageText.IndexOf(string.Format("[{0}", strArray[i]));
                if (foundIndex != -1)
                {
                    int tagIndex = foundIndex;
                    if (!item.Contains(tagIndex))
                    {
                        item.Add(tagIndex);
                    }
                }
            }
            this.messageTextInfos = item;
            this.shouldInit = true;
        }

        public void SkipAnimation()
        {
            this.MessageLabel.text = this.messageText;
            this.SetStoryIcon();
        }

        public void StartAnimation()
        {
            this.timer = 0f;
            this.textLength = 0;
            this.textIndex = 0;
            this.OnMessageAnimation = true;
            this.StoryIcon.SetActive(false);
        }

        /// <summary>
        /// Adds one character per interval, but when textLength equals the next recorded position
        /// it adds 9 at once and moves the cursor, clamped to the text length. With positions [2],
        /// the label grows to 1, then 2, then 11 letters. Once the whole text is shown,
        /// SkipAnimation runs on each update until EndAnimation clears OnMessageAnimation.
        /// </summary>
        private void updateMessage()
        {
            if (this.MessageLabel.text.Length < this.messageText.Length)
            {
                this.timer += Time.deltaTime;
                if (this.timer > this.UpdateMessageInterval)
                {
                    int num = 1;
                    if ((this.messageTextInfos.Count > this.textIndex) && (this.messageTextInfos[this.textIndex] == this.textLength))
                    {
                        num = 9;
                        this.textIndex++;
                    }
                    this.textLength += num;
                    if (this.textLength > this.messageText.Length)
                    {
                        this.textLength = this.messageText.Length;
                    }
                    this.MessageLabel.text = this.messageText.Substring(0, this.textLength);
                    this.timer = 0f;
                }
            }
            else
            {
                this.SkipAnimation();
            }
        }

        public UILabel MessageLabel
        {
            get
            {
                return this.Message.GetComponent<UILabel>();
            }
        }

        /// <summary>
        /// Zero at size rate 1. Otherwise it is half of 162 scaled by sizeRate; for example, 0.5
        /// gives 40.5. resetOffset undoes changeOffset only while sizeRate is unchanged between
        /// them.
        /// </summary>
        private float minusYPosition
        {
            get
            {
                if (this.sizeRate != 1f)
                {
                    return ((162f * this.sizeRate) / 2f);
                }
                return 0f;
            }
        }

        private Vector3 fukidashiScale
        {
            get
            {
                return this.Fukidashi.transform.localScale;
            }
        }
    }
}
