/*
 * Shows a bubble over the current tutorial targets, entity targets first and then UI targets, and
 * completes right away. It uses either the standard icon bubble or a custom prefab, and a positive
 * Time limits how long the bubble stays.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionShowBubble : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Visual/Bubble";

	[Tooltip( "Если не проставлена - иконки появяться над всеми указанными целями" )]
	public bool FirstTargetOnly = true;

	[Tooltip( "Иконка для показа стандартного иконного пузырька" )]
	public Sprite Icon;

	[Tooltip( "Время жизни пузырька" )]
	public float Time = 5;

	[Header( "Нестандартный пузырек. Icon игнорируются когда он указан" )]
	public Bubble CustomBubble;

	protected override void Begin()
	{
		foreach( EntityBase entity in Owner.Targets )
		{
			if( entity == null || entity.ViewObject == null )
				continue;

			// With FirstTargetOnly, the first entity that has a view wins, so UI targets are
			// reached only when no entity has one.
			ApplyBubble( entity.ViewObjectTransform );
			if( FirstTargetOnly )
			{
				Complete();
				return;
			}
		}

		foreach( GameObject ui in Owner.UITargets )
		{
			ApplyBubble( ui.transform );
			if( FirstTargetOnly )
			{
				Complete();
				return;
			}
		}

		Complete();
	}

	private void ApplyBubble( Transform target )
	{
		if( CustomBubble == null )
		{
			// A zero or negative Time shows the icon with no lifetime; the cast picks the overload
			// that takes a callback.
			if( Time > 0.0f )
				Bubbles.ShowIcon( Bubbles.GetBubbleNode( target ), Icon, Time );
			else
				Bubbles.ShowIcon( Bubbles.GetBubbleNode( target ), Icon, (System.Action)null );
		}
		else
		{
			BubbleGroup bubble = Bubbles.ShowCustom( Bubbles.GetBubbleNode( target ), new[] { Bubbles.BPrefab( CustomBubble.gameObject ) } );
			// A custom bubble is destroyed after Time seconds; otherwise it stays.
			if( Time > 0.0f )
				Destroy( bubble.gameObject, Time );
		}
	}
}
