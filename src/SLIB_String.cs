// SLIB_String and frame2d: namespaces that gameSystem.cs and gameSystem.menu_save_load.cs import with `using`.
// Nothing in src/ uses a name from either, so they are declared empty.
namespace SLIB_String { }
namespace frame2d { }
