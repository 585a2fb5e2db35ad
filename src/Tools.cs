/*
 * FairyGUI helpers for full-screen sizing, line splitting, clock-style time text and tutorial
 * guides. The guide helpers build a full-screen guildfinger component from the Main package and
 * place its window child over a target by converting the target's bounds into the guide's
 * coordinates. They may also add a fingerslide pointer centred on that window.
 * CreateFingerAndClickMask removes its guide on the target's first click, CreateMask leaves
 * removal to its caller, and CreateFinger adds a lone pointer that goes away on the next click.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

public static class Tools
{
    public static void SetComponentFullScreen(GComponent window)
    {
        // The Size relation keeps the component matching the root if the root's size changes after
        // this call.
        window.SetSize(GRoot.inst.width, GRoot.inst.height);
        window.AddRelation(GRoot.inst, RelationType.Size);
    }

    public static void Relogin()
    {
    }


    public static string[] SplitTextWithLines(string text)
    {
        // \r\n is listed before \n so that a Windows line break counts as one separator. Blank
        // lines are dropped, so a\r\n\r\nb gives two entries, a and b.
        return text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// 格式化时间
    /// </summary>
    public static string FormatTime(int seconds)
    {
        string returnValue;
        if (seconds < 0)
        {
            returnValue = "00:00:00";

        }
        else
        {
            // Hours are not wrapped at 24: 3725 gives 01:02:05 (1 hour, 125 left, so 2 minutes and
            // 5 seconds), and 360000 gives 100:00:00, since padding only adds a zero below 10.
            var hour = seconds / 3600;
            var hourStr = hour < 10 ? "0" + hour.ToString() : hour.ToString();

            int minute = (seconds % 3600) / 60;
            string minuteStr = minute < 10 ? "0" + minute.ToString() : minute.ToString();

            var second = (seconds % 3600) % 60;
            var secondStr = second < 10 ? "0" + second.ToString() : second.ToString();

            returnValue = hourStr + ":" + minuteStr + ":" + secondStr;
        }

        return returnValue;
    }

    /// <summary>
    /// 创建并且获得一个点击遮罩
    /// </summary>
    public static void CreateFingerAndClickMask(GObject forClick, Action callBack, bool needFinger = true, int rotate = 0)
    {
        GComponent clickGuider = UIPackage.CreateObject("Main", "guildfinger").asCom;
        SetComponentFullScreen(clickGuider);

        // Declared before it is assigned so the lambda can remove itself from onClick after the
        // first click.
        EventCallback0 onClick = null;
        onClick = () =>
        {
            forClick.onClick.Remove(onClick);
            // The guide is removed and disposed before callBack runs, so the callback sees the
            // screen without it.
            clickGuider.parent.RemoveChild(clickGuider, true);
            if (callBack != null)
            {
                callBack();
            }
        };

        forClick.onClick.Add(onClick);

        // Adding the guide to the root first puts it on stage before the target's bounds are
        // converted into its coordinates; the size is then cut to whole numbers.
        GRoot.inst.AddChild(clickGuider);

        // 遮罩和奖励item的大小和位置一样
        Rect rect = forClick.TransformRect(new Rect(0, 0, forClick.width, forClick.height), clickGuider);
        GObject window = clickGuider.GetChild("window");
        window.size = new Vector2((int)rect.size.x, (int)(rect.size.y));
        window.xy = new Vector2(rect.position.x, rect.position.y);

        if (needFinger)
        {
            GObject finger = UIPackage.CreateObject("Main", "fingerslide");
            // Centres the pointer on the window: window position plus half the window's size,
            // minus half the pointer's size. The Left_Left and Top_Top relations then keep the
            // pointer moving with the window.
            finger.xy = window.xy + window.size / 2f - finger.size / 2f;
            finger.touchable = false;
            finger.AddRelation(window, RelationType.Left_Left);
            finger.AddRelation(window, RelationType.Top_Top);
            clickGuider.AddChild(finger);

            if (rotate != 0)
            {
                // A centre pivot makes the pointer turn in place instead of about its corner.
                finger.SetPivot(0.5f, 0.5f);
                finger.rotation = rotate;
            }
        }
    }

    /// <summary>
    /// Same guide placement with no click handling; the caller must remove the returned component.
    /// </summary>
    public static GComponent CreateMask(GObject forClick)
    {
        GComponent clickGuider = UIPackage.CreateObject("Main", "guildfinger").asCom;
        SetComponentFullScreen(clickGuider);

        GRoot.inst.AddChild(clickGuider);

        // 遮罩和奖励item的大小和位置一样
        Rect rect = forClick.TransformRect(new Rect(0, 0, forClick.width, forClick.height), clickGuider);
        GObject window = clickGuider.GetChild("window");
        window.size = new Vector2((int)rect.size.x, (int)(rect.size.y));
        window.xy = new Vector2(rect.position.x, rect.position.y);

        return clickGuider;
    }

    public static void CreateFinger(GObject target, bool needAnyWhereClick = true)
    {
        GObject finger = UIPackage.CreateObject("Main", "fingerslide");
        // The target's origin is converted into root coordinates, and the pointer is then centred
        // on the target as in CreateFingerAndClickMask.
        finger.xy = target.TransformPoint(Vector2.zero, GRoot.inst) + target.size / 2f - finger.size / 2f;
        GRoot.inst.AddChild(finger);
        // The pointer is not touchable, so clicks pass through to whatever lies beneath it, the
        // target included.
        finger.touchable = false;
        EventCallback0 click = null;
        click = () =>
        {
            // Removal follows where the handler was attached: any click on the root, or only a
            // click on the target.
            if (needAnyWhereClick)
            {
                GRoot.inst.onClick.Remove(click);
            }
            else
            {
                target.onClick.Remove(click);
            }

            finger.parent.RemoveChild(finger, true);
        };

        if (needAnyWhereClick)
        {
            GRoot.inst.onClick.Add(click);
        }
        else
        {
            target.onClick.Add(click);
        }
    }
}
