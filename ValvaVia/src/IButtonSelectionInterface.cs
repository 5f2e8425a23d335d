/*
 * Contract for a selectable button: selection state, colours, node access, position, and showing
 * or hiding its prompt.
 */
using UnityEngine;

public interface IButtonSelectionInterface
{
	void SetSelected(bool seleted);

	void SetColor(Color color);

	void SetForegroundColor(Color color);

	void SetLabelColor(Color color);

	FNode GetParent();

	FNode GetNode();

	Vector3 GetPosition();

	void ShowPrompt();

	void HidePrompt();
}
