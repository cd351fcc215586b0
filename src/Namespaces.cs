// Namespaces that the game's files name in a using directive and take no type from.
namespace Happy {}
namespace Star {}
namespace Network {}
namespace XeSys {}
namespace XeSys.Gfx {}
namespace appInput {}
namespace GameEnum {}
namespace ObjExtends {}
namespace Unit.CharacterData.SkillData {}
namespace UnityEditor {}
