// Shared definitions of the game; FurnitureController.cs and Region.cs import this namespace.
namespace Define
{
}
