/*
 * Declares the card screen click callbacks and the stats a list can be sorted by. Unlike the
 * same-named delegate in C.Mypage.Object, this ClickDeckUcardButtonHandler takes its card as
 * object, so handlers must cast it. The sort callback passes its type as a string.
 */
using System;
using Models;
using Object = UnityEngine.Object;

namespace C.Ucard.Object 
{
    public delegate void ClickSortButtonHandler(object sender, string sortType);
    public delegate void ClickSellUnitHandler(object sender, UserCardStructure st);
    public delegate void ClickDeckUcardButtonHandler(object sender, object st);
    public delegate void ClickSkillButtonHandler(object sender, UserCardSkillStructure St);
    public delegate void ClickCardAbilityButtonHandler(object sender, CardAbilityStructure St);

    public enum SortObjectControllerSortType
    {
        Undefined,
        Power,
        Defense,
        Heal,
        Hp,
    }
}
