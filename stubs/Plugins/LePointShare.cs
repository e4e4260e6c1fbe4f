// Replacement of the LePoint (乐币) platform share SDK: the game only names its namespace (using LePlatform.LePointShare in Load.cs and Menu.cs) and uses nothing in it.
namespace LePlatform.LePointShare
{
}
