/*
 * Declares an empty component type deriving from drataLorBehaviour, with no members of its own.
 */
using UnityEngine;
using Models;
using Utility;

namespace C.Ucard.Object
{
	public class EjectButton : drataLorBehaviour
	{
    }	
}
