/// <summary>
/// Something that runs entity actions (an FEntityActionList) and can play animations by name or
/// type for them.
/// </summary>
public interface IEntity
{
	void AddAction(FEntityAction action);

	void RemoveAction(FEntityAction action);

	void StopAllActions(bool fromDamage = false);

	void StopTweenActionsOfProperty(string propertyName);

	float PlayAnim(string name, bool recursive);

	float GetAnimLength(string name, bool recursive);

	FAnimState PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder);
}
