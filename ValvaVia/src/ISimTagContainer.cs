/*
 * Exposes a set of integer tag IDs; being a HashSet, it holds each ID once.
 */
using System.Collections.Generic;

public interface ISimTagContainer
{
	HashSet<int> Tags { get; }
}
