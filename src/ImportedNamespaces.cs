// Namespaces of the maker's shared libraries that files of this game import but take no type
// from; each is declared empty here so those using directives compile.
// GUIAnimation: BaseRoomEdit.cs, BaseResourceProductionRoomEdit.cs
// GameHelpers, Constants: DefaultManipulator.cs, DefaultManipulatorScaleLimited.cs
// Net: MapCloud.cs, MapSlot.cs
// ThriftCompatible: CastleDataManager.cs
// JSONClasses: MapManager.cs
// BitcodeDLLGateway: ResourceManager.cs
// PelreVel.StandardQuantity: MainSceneLayout.cs
// Valvatix.Bundle: DataManager.cs

namespace GUIAnimation { }

namespace GameHelpers { }

namespace Constants { }

namespace Net { }

namespace ThriftCompatible { }

namespace JSONClasses { }

namespace BitcodeDLLGateway { }

namespace PelreVel.StandardQuantity { }

namespace Valvatix.Bundle { }
