/*
 * An empty class with no fields or methods that only declares the type.
 */
using UnityEngine;

public class FPlayerCampaign
{
}
