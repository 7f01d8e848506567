/*
 * A treehouse animation section with no behaviour beyond its base class.
 */
using UnityEngine;

public class TreehouseEnterHouse : SectionAnimationBase
{
}
