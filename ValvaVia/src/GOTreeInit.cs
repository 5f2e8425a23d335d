using System;

/// <summary>
/// All Functions and Properties that are triggered or called by Messaging from the BehaviorTree need to implement this
/// attribute if they get called from the BehaviorTree.GOTree System.
/// </summary>
public class GOTreeInit : Attribute
{
}
