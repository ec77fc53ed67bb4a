// Namespace imported by MenuLogic, MoneyHudLogic and StaminaHudLogic; nothing of it is used.
namespace LowLevelSystems { }
