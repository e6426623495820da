/*
 * Base for tutorial actions that can block UI clicks. While blocked, a handler on
 * GameCamera.OnClickUI strips the raycast results, keeping only hits on one allowed object when
 * one is set. These actions report a cost of zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mimenia.SDK.Tutorial
{
	public abstract class TutorialAction : TutorialStage 
	{
		bool isBlocked = false;
		GameObject UIBlockException;

		protected void UIBlock(GameObject _allowed = null)
		{

			// The allowed object is replaced even when blocking is already on, and the flag keeps
			// the handler from being subscribed twice.
			UIBlockException = _allowed;
			if (isBlocked) return;
	        

			GameCamera.OnClickUI += UIBlocker;
			isBlocked = true;
		}

		protected void UIUnblock()
		{
			if (!isBlocked) return;

		    GameCamera.OnClickUI -= UIBlocker;
			isBlocked = false;
		}

		void UIBlocker(List<RaycastResult> _raycastResults, PointerEventData _data)
		{
			if (UIBlockException == null)
			{
				_raycastResults.Clear();
				return;
			}

			// The loop runs backwards so that RemoveAt does not skip the entry after a removed
			// one.
			for (int i = _raycastResults.Count - 1; i >= 0; i--)
			{
				if (_raycastResults[i].gameObject != UIBlockException)
				{
					_raycastResults.RemoveAt(i);
				}
			}
		}
		public override int GetCost()
		{
			return 0;
		}
	}
}
