// Stand-in for outside packages that the game names only in `using` lines (Arabic Support, HOTween,
// Gamelogic Extensions and two unknown ones): no type of theirs is used, so each namespace is empty.
namespace ArabicSupport { }
namespace Arabic_Support { }
namespace Holoville.HOTween { }
namespace Gamelogic.Extensions { }
namespace Dormetia { }
namespace Core.SimpleAudioSystem { }
