using System;
using System.Collections;
using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// Request to fuse the material cards UcardKeys into the main card MainUcardKey; the answer
    /// tells how well it went (SuccessType: normal, great, ultra, limitbreak) and whether the
    /// main card went over the deck cost.
    /// </summary>
    public class DoUnionLogStructure : ApiLogBase
    {
        public DoUnionLogStructure()
        {
            UcardKeys = new List<string>();
        }

        public string MainUcardKey { get; set; }
        public List<string> UcardKeys { get; set; }
        public string SuccessType { get; set; }
        public bool IsCostOver { get; set; }
    }

    public class ServerForDoUnion : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.UNION_DO;
        }
    }

    /// <summary>
    /// The fusion being put together: a main card and a fixed number of material slots, empty
    /// slots null and filled ones packed at the front. Cards are held by key, so after the fusion
    /// GetMainUcard gives the card as the answer left it and GetBeforeMainUcard the card before.
    /// </summary>
    public class DoUnion : ApiBase<DoUnionLogStructure, ServerForDoUnion>
    {
        // The fusion screens show five material slots.
        const int MATERIAL_UCARD_COUNT = 5;

        string mainUcardKey;
        List<string> materialUcardKeys;
        UserCardStructure beforeMainUcard;

        /// <summary>
        /// True while the fusion request is on its way.
        /// </summary>
        public bool ProcessIsStarted { get; private set; }

        public override void Init()
        {
            InitData();
            mainUcardKey = null;
            beforeMainUcard = null;
            materialUcardKeys = new List<string>();
            for (int i = 0; i < MATERIAL_UCARD_COUNT; i++)
            {
                materialUcardKeys.Add(null);
            }
        }

        public void SetMainUcard(UserCardStructure ucard)
        {
            mainUcardKey = ucard == null ? null : ucard.Id;
        }

        public UserCardStructure GetMainUcard()
        {
            if (mainUcardKey == null)
            {
                return null;
            }
            return Singleton<G>.Instance.User.St.GetUcard(mainUcardKey);
        }

        public UserCardStructure GetBeforeMainUcard()
        {
            return beforeMainUcard;
        }

        public int GetMaterialUcardIndex(UserCardStructure ucard)
        {
            if (ucard == null)
            {
                return -1;
            }
            return materialUcardKeys.IndexOf(ucard.Id);
        }

        public bool IsMaterialUcard(UserCardStructure ucard)
        {
            return GetMaterialUcardIndex(ucard) != -1;
        }

        /// <summary>
        /// Fills the first empty slot; false when every slot is taken.
        /// </summary>
        public bool AddMaterialUcard(UserCardStructure ucard)
        {
            int index = materialUcardKeys.IndexOf(null);
            if (ucard == null || index == -1)
            {
                return false;
            }
            materialUcardKeys[index] = ucard.Id;
            return true;
        }

        /// <summary>
        /// The slots after the removed one move up, and an empty slot is added at the end.
        /// </summary>
        public void RemoveMaterialUcard(UserCardStructure ucard)
        {
            int index = GetMaterialUcardIndex(ucard);
            if (index == -1)
            {
                return;
            }
            materialUcardKeys.RemoveAt(index);
            materialUcardKeys.Add(null);
        }

        public void ClearMaterialUcards()
        {
            for (int i = 0; i < materialUcardKeys.Count; i++)
            {
                materialUcardKeys[i] = null;
            }
        }

        /// <summary>
        /// One entry per slot, null for an empty one, unless filterEmpty leaves the empty slots
        /// out.
        /// </summary>
        public List<UserCardStructure> GetMaterialUcards(bool filterEmpty)
        {
            var user = Singleton<G>.Instance.User;
            var ret = new List<UserCardStructure>();
            foreach (string key in materialUcardKeys)
            {
                if (key != null)
                {
                    ret.Add(user.St.GetUcard(key));
                }
                else if (!filterEmpty)
                {
                    ret.Add(null);
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends the main card and the filled slots, keeping the main card as it was for
        /// GetBeforeMainUcard.
        /// </summary>
        public new IEnumerator Process(Action<bool> callback = null)
        {
            ProcessIsStarted = true;
            if (mainUcardKey != null)
            {
                St.MainUcardKey = mainUcardKey;
                St.UcardKeys = materialUcardKeys.FindAll(x => x != null);
                beforeMainUcard = GetMainUcard();
            }
            return base.Process(result => {
                ProcessIsStarted = false;
                if (callback != null)
                {
                    callback(result);
                }
            });
        }
    }
}
