/*
 * Declares the click callback that carries the sender and a user card.
 */
using Models;

namespace C.Mypage.Object
{
    public delegate void ClickDeckUcardButtonHandler(object sender, UserCardStructure st);
}
