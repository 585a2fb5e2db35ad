/*
 * Classifies a single-finger drag on a host object as horizontal or vertical and fires the
 * matching listener once per touch. A touch on the host subscribes stage-wide move and end
 * handlers. The move handler waits until the rounded movement on either axis reaches a threshold,
 * then unsubscribes both handlers and fires one event. Touch end, a second finger or disabling
 * also drops the stage handlers.
 */
using UnityEngine;
using FairyGUI;

public class DragGestur : EventDispatcher
{
	public EventListener OnHorizontalDragStart { get; set; }
	public EventListener OnVerticalDragStart { get; set; }

	Vector2 _startPoint;
	GObject _host;

	public DragGestur(GObject host)
	{
		_host = host;

		OnHorizontalDragStart = new EventListener(this, "OnHorizontalDragStart");
		OnVerticalDragStart = new EventListener(this, "OnVerticalDragStart");

		Enable(true);
	}

	public void Dispose()
	{
		// Enable(false) runs first because it reads _host, which is nulled last.
		Enable(false);
        OnHorizontalDragStart.Clear();
        OnVerticalDragStart.Clear();
		_host = null;
	}

	public void Enable(bool value)
	{
		if (value)
			_host.onTouchBegin.Add(__touchBegin);
		else
		{
			_host.onTouchBegin.Remove(__touchBegin);
			Stage.inst.onTouchMove.Remove(__touchMove);
			Stage.inst.onTouchEnd.Remove(__touchEnd);
		}
	}

	void __touchBegin(EventContext context)
	{
		if (Stage.inst.touchCount > 1)
		{
			Stage.inst.onTouchMove.Remove(__touchMove);
			Stage.inst.onTouchEnd.Remove(__touchEnd);
			return;
		}

		InputEvent evt = context.inputEvent;
		_startPoint = new Vector2(evt.x, evt.y);
		Stage.inst.onTouchMove.Add(__touchMove);
		Stage.inst.onTouchEnd.Add(__touchEnd);
	}

	void __touchMove(EventContext context)
	{
		if (Stage.inst.touchCount > 1)
			return;

		InputEvent evt = context.inputEvent;
		Vector2 pt2 = new Vector2(evt.x, evt.y);
		Vector2 sub = _startPoint - pt2;
		sub.x = UnityEngine.Mathf.Abs(UnityEngine.Mathf.Round(sub.x));
		sub.y = UnityEngine.Mathf.Abs(UnityEngine.Mathf.Round(sub.y));
		if (sub.x == 0 && sub.y == 0)
			return;

		// The threshold is UIConfig.touchDragSensitivity on touch screens and 5 otherwise; with 5,
		// a move of (3,4) keeps waiting.
		int sensitivity = Stage.touchScreen ? UIConfig.touchDragSensitivity : 5;
		if (sub.x < sensitivity && sub.y < sensitivity)
			return;

		Stage.inst.onTouchMove.Remove(__touchMove);
		Stage.inst.onTouchEnd.Remove(__touchEnd);

		// Ties go horizontal, so a move of (7,7) fires OnHorizontalDragStart.
		if (sub.x >= sub.y)
		{
			OnHorizontalDragStart.Call(_host);
		}
		else
		{
			OnVerticalDragStart.Call(_host);
		}
	}

	void __touchEnd(EventContext context)
	{
		Stage.inst.onTouchMove.Remove(__touchMove);
		Stage.inst.onTouchEnd.Remove(__touchEnd);
	}
}
