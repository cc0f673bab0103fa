// SLIB_String and frame2d: namespaces that gameSystem.cs and gameSystem_1.cs import with `using`.
// Nothing in src/ uses a name from either, so they are declared empty.
namespace SLIB_String { }
namespace frame2d { }
