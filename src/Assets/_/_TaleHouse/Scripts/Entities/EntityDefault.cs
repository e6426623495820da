/*
 * Entity type adding no members or behaviour beyond EntityBase.
 */
using Mimenia.SDK.Entities;

public class EntityDefault : EntityBase
{
	
}
