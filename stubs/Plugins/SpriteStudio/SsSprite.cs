// Stand-in for SpriteStudio's SsSprite, the component that plays a sprite animation; the game only
// switches it off.
using UnityEngine;

public class SsSprite : MonoBehaviour
{
}
