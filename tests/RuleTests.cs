/*
 * Checks the game's rules as xUnit facts on the GameTest base. Most facts start a paused game,
 * place pieces with Piece and Land, then read the 10 by 20 field through Row, Cell, the brick
 * container and the on-screen texts. Run replays scripted steps (click, wait, type, focus on/off),
 * so timed behaviour is checked by advancing waits past its delay. Settings and records are read
 * and set through PlayerPrefs before Start, and sound and ad calls are checked in the captured
 * Output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

// The rules the jobs rest on.
public class RuleTests : GameTest
{
    [Fact]
    public void PiecesCollideWithWallsFloorAndBricksAndTurnsAreRefused()
    {
        PausedGame();
        var o = Piece<BlockO>();
        // An O piece is two cells wide and tall. At x 8 it reaches column 9 and fits, while x 9
        // would need column 10. Row 18 fills rows 18 and 19, while row 19 would need row 20. Row
        // -1 still fits, so space above the top edge is not a collision.
        Assert.False(M.CheckBlock(o, 0, 18) || M.CheckBlock(o, 8, 0) || M.CheckBlock(o, 0, -1));
        Assert.True(M.CheckBlock(o, -1, 0) && M.CheckBlock(o, 9, 0) && M.CheckBlock(o, 0, 19));
        var upright = Piece<BlockI>(1);
        Assert.False(M.CheckBlock(upright, -2, 0) || M.CheckBlock(upright, 7, 0));
        Assert.True(M.CheckBlock(upright, -3, 0) && M.CheckBlock(upright, 8, 0));
        Land(Piece<BlockO>(), 4, 18);
        // The landed O fills columns 4 and 5 of rows 18 and 19. An O at (3,17) overlaps it at
        // (4,18), while (2,17) and (4,16) only touch it.
        Assert.True(M.CheckBlock(o, 3, 17) && M.CheckBlock(o.BlockMatrix, 2, 5, 18));
        Assert.False(M.CheckBlock(o, 2, 17) || M.CheckBlock(o, 4, 16));

        o.FieldPosX = 0;
        // A blocked move leaves the position unchanged, both against the wall and against the
        // landed O at column 4.
        o.MoveHorizontal(-1);
        Assert.Equal(0, o.FieldPosX);
        o.FieldPosX = 3;
        o.FieldPosY = 17;
        o.MoveHorizontal(1);
        Assert.Equal(3, o.FieldPosX);

        ClearOutput();
        var lying = Piece<BlockI>();
        lying.FieldPosX = 3;
        lying.FieldPosY = 16;
        lying.RotateBlock();
        upright.FieldPosX = -2;
        upright.RotateBlock();
        Assert.True(lying.BlockMatrix[1, 0] && upright.BlockMatrix[0, 2]);
        Assert.Equal("", Output);
        lying.FieldPosY = 5;
        // At row 5 the turn has room, so the matrix changes and the rotate sound plays.
        lying.RotateBlock();
        Assert.True(lying.BlockMatrix[0, 2] && !lying.BlockMatrix[1, 0]);
        Assert.Contains("[sound] Stage plays round", Output);
    }

    [Fact]
    public void DropRowIsAboveTheFloorOrTheFirstBrickBelow()
    {
        PausedGame();
        var o = Piece<BlockO>();
        o.FieldPosX = 4;
        // The drop row is the piece's top row when it rests. An empty field gives 18 for an O.
        Assert.Equal(18, M.GetLastDropRow(o));
        Land(Piece<BlockI>(1), 3, 10);
        Assert.Equal(8, M.GetLastDropRow(o));
        // The search starts from the piece's current row, so from row 14, below the I, the floor
        // is reached again.
        o.FieldPosY = 14;
        Assert.Equal(18, M.GetLastDropRow(o));
        o.FieldPosX = 6;
        o.FieldPosY = 0;
        Assert.Equal(18, M.GetLastDropRow(o));
        var lying = Piece<BlockI>();
        lying.FieldPosX = 3;
        Assert.Equal(8, M.GetLastDropRow(lying));
    }

    [Fact]
    public void FullRowsClearAndScore()
    {
        PausedGame();
        // Each ClearTwoRows ends with a score 110 higher, so this fact and the level fact both
        // rely on that step.
        ClearTwoRows(18);
        Assert.Equal("110", Find("txtScore").text);
        Assert.Equal("0000000000", Row(19));
        // One more cleared row adds 10, which the title shows as "+10". The two bricks left over
        // fall to row 19.
        ClearRow();
        Assert.Equal("120", Find("txtScore").text);
        Assert.Equal("+10", Find("title").text);
        Assert.Equal("0000000022", Row(19));
        Assert.Equal(2, M.BrickContainer.numChildren);
        // Bricks are drawn 68 pixels per row, so a brick in row 19 sits at y 1292.
        Assert.Equal(19 * 68, M.BrickContainer.GetChildAt(0).y);
    }

    [Fact]
    public void LevelRisesEvery500PointsAndSpeedsTheFall()
    {
        PausedGame();
        Assert.Equal(1, M.grade);
        Assert.Equal(150f, M.GetNormalFallSpeed());
        // After four steps the score is 440 and the level is still 1. After five it is 550 and the
        // level is 2, so a level is reached at each full 500.
        for (int i = 1; i <= 10; i++)
        {
            ClearTwoRows(18);
            if (i == 4 || i == 5)
            {
                Assert.Equal(i == 4 ? 1 : 2, M.grade);
            }
        }
        Assert.Equal("1100", Find("txtScore").text);
        Assert.Equal("3", Find("txtLevel").text);
        // At level 3 the fall speed is 200 against 150 at level 1. The piece already falling is
        // given the new speed as well.
        Assert.Equal(200f, M.GetNormalFallSpeed());
        Assert.Equal(200f, Private<Block>("currentBlock").FallSpeed);
    }

    [Fact]
    public void GameIsOverWhenAPieceCannotEnter()
    {
        PausedGame();
        // A piece at the top left still leaves room for the next one, so play goes on.
        Land(Piece<BlockO>(), 0, 0, 2.1f);
        Assert.NotNull(Private<Block>("currentBlock"));
        Assert.Null(Root("询问是否看广告窗口"));
        // An O over columns 4 and 5 of the top rows blocks entry, so no new piece is made. The
        // prompt window only appears after the wait below.
        Land(Piece<BlockO>(), 4, 0);
        Assert.Null(Private<Block>("currentBlock"));
        Assert.Null(Root("询问是否看广告窗口"));
        Run("wait 2.1");
        // By then the whole field of 10 × 20 = 200 cells is drawn as bricks.
        Assert.Equal(200, M.BrickContainer.numChildren);
        Assert.NotNull(Root("询问是否看广告窗口"));
    }

    [Fact]
    public void SpecialModesOpenAtTheirNormalRecord()
    {
        var buttons = new[] { "btnForteen", "btnWave", "btnDark", "btnTower" };
        var needs = new[] { 1000, 2000, 3000, 5000 };
        for (int open = 0; open <= 4; open++)
        {
            // The normal-mode record is stored as name, colon and score. Each pass gives either
            // 999, one point short of the first mode, or exactly the score that opens the next
            // mode.
            int record = open == 0 ? 999 : needs[open - 1];
            PlayerPrefs.SetString("recordbt_Nomal", "Ann:" + record);
            Start();
            // Child n4 of the special button and n6 of each mode button show while that mode is
            // still closed.
            Assert.Equal(open == 0, Find("btnSpecial").asCom.GetChild("n4").visible);
            Run("click btnSpecial");
            var window = Root("特殊窗口")?.asCom;
            Assert.Equal(open == 0, window == null);
            for (int i = 0; i < 4 && window != null; i++)
            {
                Assert.Equal(i >= open, window.GetChild(buttons[i]).asCom.GetChild("n6").visible);
            }
            if (open < 4)
            {
                // With no mode open, clicking btnSpecial already showed the tip, so no further
                // click is made. Otherwise the first closed mode is clicked, and the tip names the
                // score it needs.
                Run(open > 0 ? "click " + buttons[open] : "");
                Assert.StartsWith("Reach " + needs[open] + " points", Root("提示窗口").asCom.GetChild("title").text);
            }
        }
        // With a record of 5000 all four modes are open, and btnTower starts a Two Tower game.
        Run("click " + buttons[3], "wait 0.1");
        Assert.Equal(GameType.TwoTower, M.GameType);
    }

    [Fact]
    public void WaveRaisesAHalfRowEvery20thLandingFromAlternateSides()
    {
        PausedGame("btnWave");
        for (int i = 0; i < 3; i++)
        {
            ClearTwoRows(18);
        }
        // Three double clears land 15 pieces, so this is landing 16, and its cells show as 2.
        Land(Piece<BlockO>(), 0, 18);
        Assert.Equal("2200000000", Row(19));
        for (int x = 2; x < 10; x += 2)
        {
            // Landing 20 fills rows 18 and 19, which clear. The wave then adds alternate bricks
            // valued 8 in row 19, starting from column 0.
            Land(Piece<BlockO>(), x, 18, 0.5f);
        }
        Assert.Equal("8080808080", Row(19));
        Assert.Equal(5, M.BrickContainer.numChildren);
        Assert.All(M.BrickContainer.GetChildren(), b => Assert.Equal("ui://wajmlelfpodv24", b.icon));
        // Twenty more landings bring the next half row from the other side. It pushes the first
        // one up to row 18.
        for (int i = 0; i < 4; i++)
        {
            ClearTwoRows(16);
        }
        Assert.Equal("8080808080", Row(18));
        Assert.Equal("0808080808", Row(19));
    }

    [Fact]
    public void TwoTowersDropABlackPieceEvery20thLandingAgainstAlternateWalls()
    {
        PausedGame("btnTower");
        for (int i = 0; i < 3; i++)
        {
            ClearTwoRows(18);
        }
        for (int x = 0; x < 8; x += 2)
        {
            Land(Piece<BlockO>(), x, 18);
        }
        Assert.Empty(Black());
        // The first 19 landings add no black piece. The 20th puts one against the left wall on the
        // floor, and its bricks are the only ones drawn with that icon.
        Land(Piece<BlockO>(), 8, 18, 0.5f);
        var left = Black();
        Assert.Equal(new[] { 0, 19 }, new[] { left.Min(c => c.x), left.Max(c => c.y) });
        Assert.InRange(left.Max(c => c.x), 0, 3);
        Assert.Equal(left.Count, M.BrickContainer.GetChildren().Count(b => b.icon == "ui://wajmlelfpodv24"));
        // At landing 40 a second black piece lands against the right wall, and the left one keeps
        // all of its cells.
        for (int i = 0; i < 4; i++)
        {
            ClearTwoRows(10);
        }
        var right = Black().Except(left).ToList();
        Assert.Equal(new[] { 9, 19 }, new[] { right.Max(c => c.x), right.Max(c => c.y) });
        Assert.Equal(left, Black().Intersect(left));
    }

    /// <summary>
    /// Collects the cells valued 8, column by column, across the 10 × 20 field.
    /// </summary>
    static List<(int x, int y)> Black()
    {
        var cells = new List<(int x, int y)>();
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 20; y++)
            {
                if (Cell(x, y) == 8)
                {
                    cells.Add((x, y));
                }
            }
        }
        return cells;
    }

    [Fact]
    public void DarkShowsOnlyTheTopBrickOfEachColumn()
    {
        PausedGame("btnDark");
        Land(Piece<BlockO>(), 0, 18);
        Land(Piece<BlockO>(), 0, 16);
        Land(Piece<BlockI>(), 2, 18);
        var bricks = M.BrickContainer.GetChildren();
        Assert.Equal(12, bricks.Length);
        Assert.Equal(6, bricks.Count(b => b.visible));
        Assert.All(bricks, b => Assert.Equal(b.y == bricks.Where(c => c.x == b.x).Min(c => c.y), b.visible));
    }

    [Fact]
    public void RecordIsNameColonScorePerModeAndATieIsNoRecord()
    {
        // A record of "a:b:10" is read as name "a:b" and score 10, so only the last colon splits
        // name from score.
        PlayerPrefs.SetString("recordbt_Nomal", "a:b:10");
        PausedGame();
        Assert.Equal("10", Find("txtScoreHigh").text);
        ClearRow();
        // Scoring 10 only ties the record. The score window opens on page 0 with the old record,
        // and the stored value stays as it was.
        M.GameOver();
        Run("wait 2.1", "click btnClose");
        var window = Root("得分窗口").asCom;
        Assert.Equal(0, window.GetController("c1").selectedIndex);
        Assert.Equal("a:b 10", Find("n19/name").text + " " + Find("n19/score").text);
        Run("click n3");
        Assert.Equal("a:b:10", PlayerPrefs.GetString("recordbt_Nomal"));

        PausedGame("btnWave");
        ClearRow();
        M.GameOver();
        // Wave keeps its own record key. The first score there is saved with the typed name and
        // shown in the rank window.
        Run("wait 2.1", "click btnClose", "type title1 c:d", "click n26");
        Assert.Equal("c:d:10", PlayerPrefs.GetString("recordbt_Wave"));
        Start();
        Run("click btnRank");
        Assert.Equal("c:d 10", Find("recordbt_Wave/name").text + " " + Find("recordbt_Wave/score").text);
    }

    [Fact]
    public void SecondChanceIsOfferedOnceAndNeedsAReadyAd()
    {
        PausedGame();
        ClearRow();
        M.GameOver();
        // Watching the ad clears the board and keeps the score. A new piece is made after the wait
        // below.
        Run("wait 2.1", "click btnAd", "wait 0.1");
        Assert.Contains("[ad] rewarded video", Output);
        Assert.Null(Root("询问是否看广告窗口"));
        Assert.Equal(0, M.BrickContainer.numChildren);
        Assert.Equal("10", Find("txtScore").text);
        Run("wait 1.5");
        Assert.NotNull(Private<Block>("currentBlock"));
        // The offer is made only once per game, so the second game over goes straight to the score
        // window.
        M.GameOver();
        Run("wait 2.1");
        Assert.Null(Root("询问是否看广告窗口"));
        Assert.NotNull(Root("得分窗口"));

        PausedGame();
        // Showing the video ad here leaves none ready, so the button leads to the no-ad window.
        // Closing that window goes on to the score window.
        Admanager.Instance.ShowVideoAd(null);
        M.GameOver();
        Run("wait 2.1", "click btnAd");
        Assert.Null(Root("询问是否看广告窗口"));
        Assert.NotNull(Root("无广告提示窗口"));
        Run("click n4");
        Assert.Null(Root("无广告提示窗口"));
        Assert.NotNull(Root("得分窗口"));
    }

    [Fact]
    public void FocusPausesExceptWhileThePauseWindowIsOpen()
    {
        Start();
        // Losing focus pauses and getting it back resumes. While the pause window from n18 is
        // open, getting focus back leaves the game paused.
        Run("click btnStart", "wait 2", "focus off");
        Assert.True(M.Pause);
        Run("focus on");
        Assert.False(M.Pause);
        Run("click n18", "focus off", "focus on");
        Assert.True(M.Pause);
        Assert.NotNull(Root("Pause"));
    }

    [Fact]
    public void LanguageAndSoundAreKeptAndReadBack()
    {
        // With no stored language, a Chinese locale selects "_zh". Sound defaults to on, and the
        // start music plays.
        Environment.SetEnvironmentVariable("LANG", "zh_CN.UTF-8");
        Start();
        Assert.Equal("_zh", PlayerPrefs.GetString("lan"));
        Assert.Equal(1, PlayerPrefs.GetInt("sound"));
        Assert.Contains("[sound] GameStart plays music", Output);
        Run("click btnHelp");
        Assert.StartsWith("移动", Find("帮助窗口/n1").text);
        // Stored choices win over the locale. With sound off, index 0 of both switches is shown
        // and nothing plays.
        PlayerPrefs.SetString("lan", "_en");
        PlayerPrefs.SetInt("sound", 0);
        ClearOutput();
        Start();
        Run("click btnHelp");
        Assert.StartsWith("Move", Find("帮助窗口/n1").text);
        Assert.Equal(0, Find("btnLan").asCom.GetController("c1").selectedIndex);
        Assert.Equal(0, Find("btnSound").asCom.GetController("c1").selectedIndex);
        Assert.DoesNotContain("plays", Output);
    }

    [Fact]
    public void ToolsFormatTimeAndSplitLines()
    {
        // Negative seconds count as zero. 45296 is 12 × 3600 + 34 × 60 + 56.
        Assert.Equal("00:00:00", Tools.FormatTime(-5));
        Assert.Equal("00:00:09", Tools.FormatTime(9));
        Assert.Equal("01:01:01", Tools.FormatTime(3661));
        Assert.Equal("12:34:56", Tools.FormatTime(45296));
        // Both "\r\n" and "\n" split lines, and empty lines are dropped.
        Assert.Equal(new[] { "a", "b", "c" }, Tools.SplitTextWithLines("a\r\nb\n\n\r\nc\n"));
    }

    [Fact]
    public void DragPicksTheLongerAxisTieHorizontalAfterFivePixels()
    {
        var host = new GComponent();
        var events = DragEvents(host);
        // The longer axis sets the direction, and a tie counts as horizontal. A drag of (-4,4)
        // stays under 5 pixels on both axes and gives no event.
        foreach (var (dx, dy) in new[] { (3, -20), (8, 8), (-4, 4), (5, 0) })
        {
            Stage.inst.TouchDown(host, new Vector2(100, 100));
            Stage.inst.TouchMove(new Vector2(100 + dx, 100 + dy));
            Stage.inst.TouchUp();
        }
        Assert.Equal(new[] { "v", "h", "h" }, events);
        // The event fires during a move once 5 pixels are reached. The move to (4,-4) gives
        // nothing, the move to (5,0) adds one "h", and the count goes from 3 to 4.
        Stage.inst.TouchDown(host, new Vector2(100, 100));
        Stage.inst.TouchMove(new Vector2(104, 96));
        Stage.inst.TouchMove(new Vector2(105, 100));
        Assert.Equal("h", events.Last());
        Assert.Equal(4, events.Count);
    }
}
