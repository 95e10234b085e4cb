/*
 * Turns horizontal flicks on a GameObject into page changes on a ListPager. SetFlickEventTrigger
 * attaches a UIFlickMessage aimed at this object's onFlickLeft and onFlickRight, and those
 * handlers move the pager forward or back; Init must supply the ListPager before any flick
 * arrives. Each handler ignores the flick while the pager reports a change in progress or has no
 * page in that direction, wraps between the first and last page when looping, and on every path
 * resets the object's flick and touch message components so the next gesture is read from scratch.
 * FlickOutTween and FlickInTween slide a page panel out and back in.
 */
using System.Collections;
using UnityEngine;

namespace UIScripts.CommonParts
{
    public class FlickListManager : C.drataLorBehaviour
    {
        public ListPager listPager;

        // フリックを判定してparentにメッセージを送ります
        public UIFlickMessage SetFlickEventTrigger(GameObject go)
        {
            // Each check vector is added together with its handler name, so both lists keep the
            // same order; onCancelFlick is named as the cancel handler on this object.
            var flickMessage = go.AddComponent<UIFlickMessage>();
            flickMessage.target = this.gameObject;
            // 左方向に動いたとき
            flickMessage.CheckVectors.Add(new Vector2(-0.1f, 0));
            flickMessage.functionNames.Add("onFlickLeft");

            // 右方向に動いたとき
            flickMessage.CheckVectors.Add(new Vector2(0.1f, 0));
            flickMessage.functionNames.Add("onFlickRight");
            flickMessage.cancelFunctionName = "onCancelFlick";

            return flickMessage;
        }

        public void Init(ListPager listPager)
        {
            this.listPager = listPager;
        }

        public IEnumerator onFlickRight(GameObject go)
        {
            var flickMessage = go.GetComponent<UIFlickMessage>();
            var buttonTouchMessage = go.GetComponent<UIButtonTouchMessage>();
            if (listPager.onChange)
            {
                if (flickMessage != null)
                {
                    flickMessage.Reset();
                }
                if (buttonTouchMessage != null)
                {
                    buttonTouchMessage.Reset();
                }
                yield break;
            }
            if (!listPager.HaveBackPage)
            {
                if (flickMessage != null)
                {
                    flickMessage.Reset();
                }
                if (buttonTouchMessage != null)
                {
                    buttonTouchMessage.Reset();
                }
                yield break;
            }
            // When looping, the page update is started without waiting, so the message components
            // reset at once; page 1 wraps to maxPage, e.g. page 1 of 5 goes to 5.
            if (listPager.isLoop)
            {
                if (listPager.page <= 1)
                {
                    StartCoroutine(listPager.UpdatePage(listPager.maxPage));

                }
                else
                {
                    StartCoroutine(listPager.UpdatePage(listPager.page - 1));
                }
            }
            else
            {
                // Without looping, the handler waits for the page update to finish before
                // resetting.
                yield return StartCoroutine(listPager.UpdatePage(listPager.page - 1));
            }

            if (flickMessage != null)
            {
                flickMessage.Reset();
            }
            if (buttonTouchMessage != null)
            {
                buttonTouchMessage.Reset();
            }
            yield break;
        }

        public IEnumerator onFlickLeft(GameObject go)
        {
            var flickMessage = go.GetComponent<UIFlickMessage>();
            var buttonTouchMessage = go.GetComponent<UIButtonTouchMessage>();

            if (listPager.onChange)
            {
                if (flickMessage != null)
                {
                    flickMessage.Reset();
                }
                if (buttonTouchMessage != null)
                {
                    buttonTouchMessage.Reset();
                }
                yield break;
            }
            if (!listPager.HaveNextPage)
            {
                if (flickMessage != null)
                {
                    flickMessage.Reset();
                }
                if (buttonTouchMessage != null)
                {
                    buttonTouchMessage.Reset();
                }
                yield break;
            }
            if (listPager.isLoop)
            {
                // A looping list wraps from maxPage to page 1.
                if (listPager.page == listPager.maxPage)
                {
                    StartCoroutine(listPager.UpdatePage(1));

                }
                else
                {
                    StartCoroutine(listPager.UpdatePage(listPager.page + 1));
                }
            }
            else
            {
                yield return StartCoroutine(listPager.UpdatePage(listPager.page + 1));
            }

            if (flickMessage != null)
            {
                flickMessage.Reset();
            }
            if (buttonTouchMessage != null)
            {
                buttonTouchMessage.Reset();
            }
            yield break;
        }

        /// <summary>
        /// 指定のパネルを移動させるアニメーション
        /// -1で右に１フリック。1で左に1フリック進む
        /// </summary>
        public IEnumerator FlickOutTween(GameObject targetGo, int direction)
        {
            float waitSecond = 0.25f;
            var pos = targetGo.transform.localPosition;
            // Starts from x 0 and slides to 330*direction in 0.25 s, playing the sound as it
            // starts; direction 1 ends at +330.
            pos.x = 0;
            targetGo.transform.localPosition = pos;
            iTween.MoveTo(targetGo, iTween.Hash("x", 330f * direction, "time", waitSecond, "islocal", true));
            SoundManager.Instance.PlaySE("SE012");
            yield return new WaitForSeconds(waitSecond);
        }

        /// <summary>
        /// 指定のパネルを戻して来るアニメーション
        /// </summary>
        public IEnumerator FlickInTween(GameObject targetGo, int direction)
        {
            float waitSecond = 0.25f;
            var pos = targetGo.transform.localPosition;
            // Starts on the side opposite FlickOutTween for the same direction, e.g. direction 1
            // enters from -330, and slides to 0.
            pos.x = -330 * direction;
            targetGo.transform.localPosition = pos;
            iTween.MoveTo(targetGo, iTween.Hash("x", 0f, "time", waitSecond, "islocal", true));
            yield return new WaitForSeconds(waitSecond);
        }

    }

}
