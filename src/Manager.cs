/*
 * Runs a falling-block puzzle game on a FairyGUI screen: it sets up the UI and input, keeps the
 * grid of settled cells, lands pieces, clears full rows, and adds mode-specific rules. Start
 * builds the piece set and preview, and CreateBlock puts the previewed piece in play. Landing goes
 * through SetBlock (or DirectDown), which writes into _fields and starts the CheckRows coroutine;
 * that clears rows through SetRows, applies the Dark, TwoTower or Wave rule, and calls CreateBlock
 * again. _fields and the bricks in BrickContainer must stay in step: each occupied cell has one
 * brick at cell times BrickSize. GameOver fills the board, then offers one ad-based Restart before
 * the score window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

public class Manager : MonoBehaviour
{
    /// <summary>
    /// Grid size in cells; every array below and every bounds check in this class is sized from
    /// these two values.
    /// </summary>
    public int FieldWidth = 10;
    public int FieldHeight = 20;
    public float BlockNormalFallSpeed = 150f;
    public float blockDropSpeed = 480f;
    /// <summary>
    /// One shared instance per shape; CreateBlock and AddOneBlock reuse the same object each time
    /// that shape comes up.
    /// </summary>
    private Block[] _blocks;
    /// <summary>
    /// The preview piece chosen in advance; CreateBlock consumes it and then picks the next one.
    /// </summary>
    private int _nextBlockIndex;
    private int _nextBlockRotationCount;
    /// <summary>
    /// Indexed [x, y] with y growing downward; 0 means empty, and any value above 0 counts as
    /// occupied (a BlockType, or 8 for added bricks).
    /// </summary>
    private int[,] _fields;
    /// <summary>
    /// Pixel size of one cell; a brick at cell (x, y) sits at (x * BrickSize, y * BrickSize), and
    /// SetRows and AddOneRow compare brick.y against these multiples.
    /// </summary>
    public int BrickSize = 68;
    private GObject[] _bricks;

    private string _brickURL = "ui://wajmlelfcuf8l";
    /// <summary>
    /// Scratch arrays for SetRows, sized to one slot per cell, so every brick above a cleared row
    /// fits.
    /// </summary>
    private int[] cubeYposition;
    public bool IsDirectDown;
    private GameType _gameType;

    /// <summary>
    /// 记录掉落到底部的方块数量
    /// </summary>
    private int _dropCount = 0;

    /// <summary>
    /// TwoTower and Wave act on every 20th landed piece; AddOneRow and AddOneBlock also divide by
    /// it to alternate sides.
    /// </summary>
    private int _dropCountCondition = 20;
    private int _score;
    private GComponent _nextContainer;
    public GComponent BrickContainer;
    private GObject txtMyScore;
    private GObject txtScoreHigh;
    private GObject txtLevel;
    private GObject txtInfo;
    /// <summary>
    /// Also read through the static manager by GetNormalFallSpeed.
    /// </summary>
    public int grade = 1;
    private bool _gameStart;

    /// <summary>
    /// Set by the first Manager to run Start and cleared in OnDestroy.
    /// </summary>
    public static Manager manager;
    private LongPressGesture _leftPressGesture;
    private LongPressGesture _rightPressGesture;
    /// <summary>
    /// Each flag skips the first repeat of a long press, because the touch-begin handler has
    /// already moved the piece once.
    /// </summary>
    private bool _rightPressEnable;
    private bool _leftPressEnable;
    private Block currentBlock;
    /// <summary>
    /// Allows the ad offer in FillAllField only until one ad-driven Restart has happened.
    /// </summary>
    public bool IsFirst = true;
    /// <summary>
    /// Five translucent bricks reused to show where the current piece will land.
    /// </summary>
    private List<GObject> _shadows = new List<GObject>();
    private string _blackBlockUrl = "ui://wajmlelfpodv24";

    public GObjectPool Pool { get; set; }
    public bool Pause { get; set; }

    public GameType GameType
    {
        get { return _gameType; }
        set
        {
            _gameType = value;
            // Also loads that mode's stored high score; Start copies ScoreRecord into
            // txtScoreHigh, so the type has to be set before Start runs.
            ScoreRecord = GameStart.Instance.RankOfPlayers[GameStart.RecordPrefix + value].Score;
        }
    }

    private int Score
    {
        get { return _score; }
        set
        {
            _score = value;
            // Level starts at 1 and goes up one every 500 points, so 500 points give level 2 and
            // GetNormalFallSpeed 150 + (2 - 1) * 25 = 175.
            grade = value / 500 + 1;
            txtMyScore.text = value.ToString();
            txtLevel.text = grade.ToString();
        }
    }

    public int ScoreRecord { get; set; }

    private GComponent UI { get; set; }

    // Use this for initialization
    private void Start()
    {
        // Start wires the UI and builds the piece set before ShowNext and CreateShadows, since
        // both read _blocks; the first piece only appears once the "go" transition ends.
        UI = GRoot.inst.GetChild("Game").asCom;
        GameStart.Instance.PlayBackMusic(false);
        string[] arr = {"#336699","#cc6699","#669966","#66cc99","#ff9966"};
        GGraph bg = UI.GetChild("n29").asCom.GetChild("background").asGraph;
        // Picks one of the five listed colours at random for the background.
        bg.color = ToolSet.ConvertFromHtmlColor(arr[UnityEngine.Random.Range(0, arr.Length)]);
        _nextContainer = UI.GetChild("Next").asCom;
        BrickContainer = UI.GetChild("brickContainer").asCom;
        txtMyScore = UI.GetChild("txtScore");
        txtMyScore.text = "0";
        txtScoreHigh = UI.GetChild("txtScoreHigh");
        txtScoreHigh.text = ScoreRecord.ToString();
        txtLevel = UI.GetChild("txtLevel");
        txtInfo = UI.GetChild("title");
        var btnLeft = UI.GetChild("btnLeft");
        btnLeft.onTouchBegin.Add(BtnLeftClick);
        // These are static settings, so they are set before either gesture is created; with them a
        // hold starts after 0.15 s and repeats every 0.2 s.
        LongPressGesture.TRIGGER = 0.15f;
        LongPressGesture.INTERVAL = 0.2f;
        _leftPressGesture = new LongPressGesture(btnLeft);
        _leftPressGesture.onAction.Add(LeftGestureAction);
        _leftPressGesture.onEnd.Add(LeftGestureEnd);
        var btnRight = UI.GetChild("btnRight");
        btnRight.onTouchBegin.Add(BtnRightClick);
        _rightPressGesture = new LongPressGesture(btnRight);
        _rightPressGesture.onAction.Add(RightGestureAction);
        _rightPressGesture.onEnd.Add(RightGestureEnd);

        UI.GetChild("btnDown").onClick.Add(BtnDownClick);
        UI.GetChild("btnRotate").onClick.Add(BtnRotateClick);
        UI.GetChild("n18").onClick.Add(BtnPauseClick);
        // Only the first instance becomes the static manager; GetNormalFallSpeed and OnDestroy go
        // through it.
        if (manager == null)
        {
            manager = this;
        }

        Pool = new GObjectPool(transform);
        // Every mode except FourteenBlock uses the seven four-cell shapes; FourteenBlock adds
        // seven more.
        if (GameType != GameType.FourteenBlock)
        {
            _blocks = new Block[]
            {
                new BlockT(), new BlockO(), new BlockZ(),
                new BlockL(), new BlockJ(), new BlockS(), new BlockI()
            };
        }
        else
        {
            _blocks = new Block[]
            {
                new BlockT(), new BlockO(), new BlockZ(),
                new BlockL(), new BlockJ(), new BlockS(), new BlockI(), new Block2I(), new Block2J(), new Block2L(),
                new Block2N(), new Block2O(), new Block2T(), new Block2W()
            };
        }

        // All three arrays are sized here, so FieldWidth and FieldHeight must be set before Start.
        _fields = new int[FieldWidth, FieldHeight];
        cubeYposition = new int[FieldHeight*FieldWidth];
        _bricks = new GObject[FieldHeight*FieldWidth];
        _nextBlockIndex = UnityEngine.Random.Range(0, _blocks.Length);
        _nextBlockRotationCount = UnityEngine.Random.Range(0, 4);
        Transition tran = UI.GetTransition("go");
        ShowNext();
        CreateShadows();
        tran.Play(() =>
        {
            CreateBlock();
            _gameStart = true;
        });
        Admanager.Instance.ShowBannerAd((int) AdType.TopGame);
    }

    private void RightGestureEnd(EventContext context)
    {
        _rightPressEnable = false;
    }

    /// <summary>
    /// The first action of a hold only arms the flag; later actions move the piece one column right
    /// each interval, and RightGestureEnd disarms it.
    /// </summary>
    private void RightGestureAction(EventContext context)
    {
        if (!_rightPressEnable)
        {
            _rightPressEnable = true;
        }
        else
        {
            currentBlock?.MoveHorizontal(1);
        }
    }

    private void LeftGestureEnd(EventContext context)
    {
        _leftPressEnable = false;
    }

    private void LeftGestureAction(EventContext context)
    {
        if (!_leftPressEnable)
        {
            _leftPressEnable = true;
        }
        else
        {
            currentBlock?.MoveHorizontal(-1);
        }
    }

    private void BtnRotateClick(EventContext context)
    {
        currentBlock?.RotateBlock();
    }

    private void BtnDownClick(EventContext context)
    {
        // Only raises the flag, and only while a piece is in play.
        if (currentBlock != null)
            IsDirectDown = true;
    }

    private void BtnRightClick(EventContext context)
    {
        currentBlock?.MoveHorizontal(1);
    }

    private void BtnLeftClick(EventContext context)
    {
        currentBlock?.MoveHorizontal(-1);
    }

    private void BtnPauseClick(EventContext context)
    {
        // Ignored until the opening transition has finished.
        if (!_gameStart)
        {
            return;
        }

        Admanager.Instance.HideBannerAD((int) AdType.TopGame);
        Admanager.Instance.ShowBannerAd((int) AdType.Pause);
        // Each click flips Pause, but the window is only built when the flip lands on paused.
        Pause = !Pause;
        ShowPauseWindow();
    }

    private void ShowPauseWindow()
    {
        if (!Pause)
        {
            return;
        }

        // Named "Pause" so OnApplicationFocus can find it.
        var pauseWindow = UIPackage.CreateObject("Main", "暂停窗口").asCom;
        pauseWindow.name = "Pause";
        Tools.SetComponentFullScreen(pauseWindow);
        var btnHome = pauseWindow.GetChild("btnHome");
        var btnGo = pauseWindow.GetChild("btnGo");
        btnHome.onClick.Add(() =>
        {
            Admanager.Instance.HideBannerAD((int)AdType.Pause);
            // Removes and disposes every root child, this game screen included, before showing
            // home.
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
            GameStart.Instance.ShowHome(false);
            GameStart.Instance.PlayBackMusic(true);
        });
        btnGo.onClick.Add(() =>
        {
            pauseWindow.Dispose();
            Pause = false;
            Admanager.Instance.HideBannerAD((int) AdType.Pause);
            Admanager.Instance.ShowBannerAd((int) AdType.TopGame);
        });
        GRoot.inst.AddChild(pauseWindow);
    }

    private void OnDestroy()
    {
        // Each shape's UI was added to the shadow container by CreateShadows, so it is disposed
        // here along with the pool and the gestures.
        foreach (var block in manager._blocks)
        {
            block.BlockUI.Dispose();
        }

        Pool.Clear();
        _leftPressGesture.onAction.Clear();
        _leftPressGesture.onEnd.Clear();
        _leftPressGesture.Dispose();
        _rightPressGesture.onAction.Clear();
        _rightPressGesture.onEnd.Clear();
        _rightPressGesture.Dispose();

        manager = null;
    }

    private void OnApplicationFocus(bool focus)
    {
        // While the pause window is up, regaining focus must not clear Pause under it; otherwise
        // Pause simply follows focus.
        if (GRoot.inst.GetChild("Pause") != null)
        {
            return;
        }

        Pause = !focus;
    }

    public float GetNormalFallSpeed()
    {
        // Adds 25 per level above 1, so grade 5 gives 150 + 4 * 25 = 250.
        return manager.BlockNormalFallSpeed + (manager.grade - 1) * 25;
    }

    public void OnEnd()
    {
        if (currentBlock == null)
        {
            return;
        }

        // Puts the current piece back to the level's normal fall speed; does nothing when no piece
        // is in play.
        currentBlock.FallSpeed = GetNormalFallSpeed();
    }

    /// <summary>
    /// 产生下一个方块
    /// </summary>
    private void CreateBlock()
    {
        // Reset comes first, then the matrix is rotated once per preview step, copying the rotated
        // matrix over BlockMatrix and adding 90 degrees to the UI each time, so the piece matches
        // the previewed orientation.
        currentBlock = _blocks[_nextBlockIndex];
        currentBlock.Reset();
        for (int i = 0; i < _nextBlockRotationCount; i++)
        {
            bool[,] tmpMatrix = currentBlock.GetBoolMatrixForRotate();
            Array.Copy(tmpMatrix, currentBlock.BlockMatrix, currentBlock.Size * currentBlock.Size);
            currentBlock.Rotation = currentBlock.BlockUI.rotation + 90;
        }

        // The next piece is drawn only after the current one is taken, so the preview always shows
        // the following piece.
        _nextBlockIndex = UnityEngine.Random.Range(0, _blocks.Length);
        _nextBlockRotationCount = UnityEngine.Random.Range(0, 4);
        ShowNext();
        currentBlock.StartWork();
    }

    /// <summary>
    /// 显示下一个方块
    /// </summary>
    private void ShowNext()
    {
        // The old preview is set back to full scale before it goes back to the pool, so the next
        // user does not get a shrunken object.
        if (_nextContainer.numChildren > 0)
        {
            GObject first = _nextContainer.RemoveChildAt(0);
            first.scale = Vector2.one;
            Pool.ReturnObject(first);
        }

        var block = Pool.GetObject(_blocks[_nextBlockIndex].ResourceURL);
        block.SetPivot(0.5f, 0.5f, true);
        block.rotation = 90 * _nextBlockRotationCount;
        // Scales the piece art to 58/102 of its size (about 0.57) to fit the preview box, rotated
        // 90 degrees per pending rotation and centred.
        var scaleRate = 58/102f;
        block.scale = new Vector2(scaleRate, scaleRate);
        block.xy = new Vector2(_nextContainer.width / 2, _nextContainer.height / 2);
        _nextContainer.AddChild(block);
    }

    public int GetFieldWidth()
    {
        return FieldWidth;
    }

    public int GetFieldHeight()
    {
        return FieldHeight;
    }

    private void CreateShadows()
    {
        var shadowContainer = UI.GetChild("shadowContainer").asCom;
        // Makes five hidden shadow bricks and moves every shape's UI into the same container, so
        // pieces are drawn there.
        for (int i = 0; i < 5; i++)
        {
            var shadow = Pool.GetObject(_brickURL);
            shadow.alpha = 0.3f;
            shadow.visible = false;
            shadowContainer.AddChild(shadow);
            _shadows.Add(shadow);
        }

        foreach (var block in _blocks)
        {
            shadowContainer.AddChild(block.BlockUI);
        }
    }

    private void HideShadows()
    {
        for (int i = 0; i < _shadows.Count; i++)
        {
            _shadows[i].visible = false;
        }
    }

    public void MoveShadows(Block block)
    {
        // Shadows are hidden when the landing row is below 4, which includes the -1 from
        // GetLastDropRow.
        int row = GetLastDropRow(block);
        if (row < 4)
        {
            HideShadows();
            return;
        }

        int index = 0;
        for (int y = 0; y < block.Size; y++)
        {
            for (int x = 0; x < block.Size; x++)
            {
                int FieldX = block.FieldPosX + x;
                int FieldY = row + y;
                if (FieldX < 0 || FieldX >= FieldWidth)
                {
                    continue;
                }

                if (FieldY < 0 || FieldY >= FieldHeight)
                {
                    continue;
                }

                // Each filled cell takes the next shadow in order and copies the piece's brick
                // icon.
                if (block.BlockMatrix[y, x])
                {
                    var shadow = _shadows[index];
                    index++;

                    shadow.xy = new Vector2(FieldX*BrickSize, FieldY*BrickSize);
                    shadow.visible = true;
                    shadow.icon = block.BlockUI.GetChildAt(0).icon;
                }
            }
        }
    }

    public int GetLastDropRow(Block block)
    {
        // Steps the piece down from its current row until the first colliding row; the row just
        // above that is where it lands.
        for (int row = block.FieldPosY; row <= FieldHeight - 1; row++)
        {
            if (CheckBlock(block, block.FieldPosX, row))
            {
                return row - 1;
            }
        }

        // -1 means no colliding row was found.
        return -1;
    }

    /// <summary>
    /// 检测是否可以设置方块，或者碰到了边缘
    /// </summary>
    public bool CheckBlock(Block block, int xPos, int yPos)
    {
        return CheckBlock(block.BlockMatrix, block.Size, xPos, yPos);
    }

    public bool CheckBlock(bool[,] blockMatrix, int size, int xPos, int yPos)
    {
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                int realX = xPos + x;
                int realY = yPos + y;
                // The wall and floor checks come before the grid lookup, so _fields is only read
                // at an index inside the grid; empty cells may hang outside the field, e.g. a
                // size-3 matrix with an empty left column may sit at xPos -1.
                if (realX < 0 && blockMatrix[y, x])
                {
                    return true;
                }

                if (realX >= FieldWidth && blockMatrix[y, x])
                {
                    return true;
                }

                if (realY >= FieldHeight && blockMatrix[y, x])
                {
                    return true;
                }

                // Cells above the top (realY < 0) never collide, so a piece can enter partly above
                // the field.
                if (realY >= 0 && blockMatrix[y, x] && _fields[realX, realY] > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }


    public void SetBlock(Block block, int xPos, int yPos)
    {
        // Cells that fall outside the field are skipped, so parts of a piece above the top are not
        // stored.
        GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/land"));
        var blockMatrix = block.BlockMatrix;
        var blockSize = block.Size;
        for (int y = 0; y < blockSize; y++)
        {
            for (int x = 0; x < blockSize; x++)
            {
                int fieldX = xPos + x;
                int fieldY = yPos + y;
                if (fieldX < 0 || fieldX >= FieldWidth)
                {
                    continue;
                }

                if (fieldY < 0 || fieldY >= FieldHeight)
                {
                    continue;
                }

                if (blockMatrix[y, x])
                {
                    var brick = Pool.GetObject(_brickURL);
                    brick.visible = true;
                    brick.alpha = 1;
                    brick.xy = new Vector2(fieldX * BrickSize, fieldY * BrickSize);
                    brick.icon = block.BlockUI.GetChildAt(0).icon;
                    BrickContainer.AddChild(brick);
                    // The grid keeps the shape's BlockType, which CheckRows compares for the
                    // single-colour bonus.
                    _fields[fieldX, fieldY] = block.BlockType;
                }
            }
        }

        HideShadows();
        // Checks the piece's rows from its bottom matrix row upward; e.g. size 4 at yPos 10 checks
        // rows 13 down to 10.
        StartCoroutine(CheckRows(yPos + blockSize - 1, blockSize));
    }

    /// <summary>
    /// 检测行
    /// </summary>
    private IEnumerator CheckRows(int yStart, int size, bool isDrop = true)
    {
        // Waits one frame before checking rows.
        yield return null;

        int count = 1;

        // The matrix can reach below the field through empty bottom rows; size 4 at yPos 17 gives
        // 20, clamped to 19.
        if (yStart >= FieldHeight)
        {
            yStart = FieldHeight - 1;
        }

        int oldScore = Score;

        // Walks up from yStart over at most size rows, stopping at row 0.
        for (int y = yStart; y > yStart - size && y >= 0; y--)
        {
            bool same = true;
            int x = 0;
            for (; x < FieldWidth; x++)
            {
                if (_fields[x, y] <= 0)
                {
                    break;
                }

                // x stops at the first empty cell, so x == FieldWidth afterwards means the row is
                // full; same stays true only while each cell equals its left neighbour.
                if (same && x > 0)
                {
                    if (_fields[x, y] != _fields[x - 1, y])
                        same = false;
                }
            }

            //消除
            if (x == FieldWidth)
            {
                GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/over"));
                // SetRows shifts everything above down and finishes its animation before the scan
                // continues.
                yield return StartCoroutine(SetRows(y));
                // Each clear is worth 10 times its order in this check, so two rows give 10 + 20 =
                // 30, plus 40 for each row of one shape.
                Score += 10*count;

                if (same)
                {
                    Score += 40;
                }

                //消除了一行后重新检测当前行
                y++;
                // Together with the y++ above, the same row index is checked again, because the
                // row above has just moved into it.
                count++;
            }
        }

        // The popup shows the total gained here, bonuses included.
        int addScore = Score - oldScore;
        if (addScore > 0)
        {
            ShowAddScore(addScore);
        }

        if (isDrop)
        {
            // isDrop is false when AddOneBlock calls this, so an added block neither counts as a
            // drop nor starts another piece.
            _dropCount++;
            //处理过关方块
            if (GameType == GameType.Dark)
            {
                HideBelow();
            } //处理双尖塔
            else if (GameType == GameType.TwoTower)
            {
                // Waiting on AddOneBlock lets its own row check finish before CreateBlock runs.
                if (_dropCount%_dropCountCondition == 0)
                {
                    yield return AddOneBlock();
                }
            }
            else if (GameType == GameType.Wave)
            {
                if (_dropCount%_dropCountCondition == 0)
                {
                    AddOneRow();
                }
            }

            CreateBlock();
        }
    }

    /// <summary>
    /// 增加一行双色方块
    /// </summary>
    private void AddOneRow()
    {
        // The side flips every 20 drops: drop 20 gives 20 / 20 % 2 == 1, so bricks start at column
        // 0; drop 40 gives 0, so they start at column 1.
        bool leftStart = _dropCount/_dropCountCondition%2 == 1;
        int start = leftStart ? 0 : 1;
        //整体上移一行
        for (int i = 0; i < FieldHeight - 1; i++)
        {
            for (int j = 0; j < FieldWidth; j++)
            {
                // Row i takes row i + 1, so the contents of row 0 are dropped and the bottom row
                // is then cleared.
                _fields[j, i] = _fields[j, i + 1];
            }
        }

        for (int i = 0; i < FieldWidth; i++)
        {
            _fields[i, FieldHeight - 1] = 0;
        }

        // Bricks move up one cell to match the grid; those pushed above the top go back to the
        // pool.
        var children = BrickContainer.GetChildren();
        foreach (var brick in children)
        {
            brick.xy = new Vector2(brick.x, brick.y - BrickSize);
            if (brick.y < 0)
            {
                brick.RemoveFromParent();
                Pool.ReturnObject(brick);
            }
        }

        // Fills every second column of the bottom row with dark bricks, marked 8 in the grid.
        for (int i = start; i < FieldWidth; i += 2)
        {
            var brick = Pool.GetObject(_brickURL);
            brick.visible = true;
            brick.alpha = 1;
            int y = FieldHeight - 1;
           
            brick.xy = new Vector2(i * BrickSize, y * BrickSize);
            brick.icon = _blackBlockUrl;
            BrickContainer.AddChild(brick);
            _fields[i, y] = 8;
        }
    }

    /// <summary>
    /// 增加一个方块,当成了一个特殊方块放在方块下落链里
    /// </summary>
    private IEnumerator AddOneBlock()
    {
        // Uses the same alternation as AddOneRow, so the tower side switches every 20 drops.
        bool isLeft = _dropCount/_dropCountCondition%2 == 1;

        var block = _blocks[UnityEngine.Random.Range(0, _blocks.Length)];
        int rotationCount = UnityEngine.Random.Range(0, 4);
        block.Reset();
        bool[,] tmpMatrix = null;
        for (int i = 0; i < rotationCount; i++)
        {
            tmpMatrix = block.GetBoolMatrixForRotate();
            Array.Copy(tmpMatrix, block.BlockMatrix, block.Size * block.Size);
            block.Rotation = block.BlockUI.rotation + 90;
        }

        //决定方块位置
        block.FieldPosY = -block.Size + 1;
        // The piece starts with only its last matrix row at field row 0, against the left or right
        // wall.
        block.FieldPosX = isLeft ? 0 : FieldWidth - block.Size;
        // Empty columns on the wall side are skipped by moving the piece further out, so its
        // filled cells touch the wall; a size-3 matrix with an empty first column ends at
        // FieldPosX -1.
        if (isLeft)
        {
            for (int i = 0; i < block.Size; i++)
            {
                bool isEmpty = true;
                for (int j = 0; j < block.Size; j++)
                {
                    if (block.BlockMatrix[j, i])
                    {
                        isEmpty = false;
                    }
                }

                if (!isEmpty)
                {
                    break;
                }

                block.FieldPosX--;
            }
        }
        else
        {
            for (int i = block.Size - 1; i >= 0; i--)
            {
                bool isEmpty = true;
                for (int j = 0; j < block.Size; j++)
                {
                    if (block.BlockMatrix[j, i])
                    {
                        isEmpty = false;
                    }
                }

                if (!isEmpty)
                {
                    break;
                }

                block.FieldPosX++;
            }
        }

        // The piece is placed directly at its landing row, with no falling animation.
        int posY = GetLastDropRow(block);
        for (int y = 0; y < block.Size; y++)
        {
            for (int x = 0; x < block.Size; x++)
            {
                int fieldX = block.FieldPosX + x;
                int fieldY = posY + y;
                if (fieldX < 0 || fieldX >= FieldWidth)
                {
                    continue;
                }

                if (fieldY < 0 || fieldY >= FieldHeight)
                {
                    continue;
                }

                if (block.BlockMatrix[y, x])
                {
                    var brick = Pool.GetObject(_brickURL);
                    brick.visible = true;
                    brick.alpha = 1;
                    brick.xy = new Vector2(fieldX * BrickSize, fieldY * BrickSize);
                    brick.icon = _blackBlockUrl;
                    BrickContainer.AddChild(brick);
                    _fields[fieldX, fieldY] = 8;
                }
            }
        }

        // Uses the same row range rule as SetBlock.
        yield return StartCoroutine(CheckRows(posY + block.Size - 1, block.Size, false));
    }

    private void HideBelow()
    {
        var children = BrickContainer.GetChildren();
        List<GObject> bricks = new List<GObject>(children);
        // Sorting by x then y puts each column's bricks together, with the topmost first.
        bricks.Sort((GObject t1, GObject t2) =>
        {
            int result = t1.x.CompareTo(t2.x);

            if (result == 0)
            {
                return t1.y.CompareTo(t2.y);
            }

            return result;
        });

        // A start value no brick x can equal, so the first brick always opens a new column; only
        // the top brick of each column stays visible.
        float xStart = -100;
        for (int i = 0; i < bricks.Count; i++)
        {
            if (bricks[i].x != xStart)
            {
                bricks[i].visible = true;
                xStart = bricks[i].x;
            }
            else
            {
                bricks[i].visible = false;
            }
        }
    }

    private void ShowAddScore(int addScore)
    {
        txtInfo.alpha = 1;
        txtInfo.text = "+" + addScore;
        // The text stays for 1.5 s, then fades out over 0.5 s.
        Timers.inst.Add(1.5f, 1, (o) => { txtInfo.TweenFade(0, 0.5f); });
    }
    /// <summary>
    /// 直接下落
    /// </summary>
    public void DirectDown()
    {
        // The piece's UI is hidden and bricks are written straight into the grid at its landing
        // row.
        int row = GetLastDropRow(currentBlock);
        currentBlock.BlockUI.visible = false;
        SetBlock(currentBlock, currentBlock.FieldPosX, row);
    }

    private IEnumerator SetRows(int yStart)
    {
        // Shifts grid rows down over the cleared row yStart and empties row 0.
        for (int y = yStart; y > 0; y--)
        {
            for (int x = 0; x < FieldWidth; x++)
            {
                _fields[x, y] = _fields[x, y - 1];
            }
        }

        for (int x = 0; x < FieldWidth; x++)
        {
            _fields[x, 0] = 0;
        }

        //索引要动的方块 下方移除已消除的方块
        int cubeToMove = 0;
        // Bricks above the cleared row are recorded with their starting y; bricks on it go back to
        // the pool.
        var children = BrickContainer.GetChildren();
        foreach (var brick in children)
        {
            // Compares exact pixel positions, so bricks must sit exactly on BrickSize multiples.
            if (brick.y < yStart*BrickSize)
            {
                //如果在消除行以上
                cubeYposition[cubeToMove] = (int) (brick.y);
                _bricks[cubeToMove++] = brick;
            }
            else if (brick.y == yStart*BrickSize)
            {
                brick.RemoveFromParent();
                Pool.ReturnObject(brick);
            }
        }

        //下方块移动动画
        float t = 0;
        // t grows by five times the frame time, so the one-cell drop takes about 0.2 s.
        while (t <= 1)
        {
            t += Time.deltaTime*5;
            for (int i = 0; i < cubeToMove; i++)
            {
                _bricks[i].xy = new Vector2(_bricks[i].position.x, Mathf.Lerp(cubeYposition[i], cubeYposition[i] + BrickSize, t));
            }

            yield return null;
        }

        // Sets each brick exactly one cell below where it started.
        for (int i = 0; i < cubeToMove; i++)
        {
            _bricks[i].xy = new Vector2(_bricks[i].position.x, cubeYposition[i] + BrickSize);
        }
    }

    /// <summary>
    /// 游戏失败
    /// </summary>
    public void GameOver()
    {
        // Clearing the piece makes every input handler do nothing, since they use ?. or a null
        // check.
        currentBlock = null;
        StartCoroutine(FillAllField());
    }

    private IEnumerator FillAllField()
    {
        HideShadows();
        for (int y = FieldHeight - 1; y >= 0; y--)
        {
            // Colours come from the first seven shapes, changing every two rows from the bottom
            // and repeating every 14 rows; y = 10 on a 20-row field gives (19 - 10) % 14 / 2 = 4.
            int index = ((FieldHeight - 1) - y) % 14 / 2;
            for (int x = 0; x < FieldWidth; x++)
            {
                if (_fields[x, y] > 0)
                {
                    continue;
                }

                var brick = Pool.GetObject(_brickURL);
                brick.alpha = 1;
                brick.visible = true;
                brick.xy = new Vector2(x * BrickSize, y * BrickSize);
                brick.icon = _blocks[index].BlockUI.GetChildAt(0).icon;
                BrickContainer.AddChild(brick);
            }
            // Waits 2 / FieldHeight seconds per row, so the fill takes about 2 s in total.
            yield return new WaitForSeconds(2f/FieldHeight);
        }

        // The ad offer appears only while IsFirst holds; otherwise the score window shows at once.
        if (IsFirst)
        {
            var adWindow = UIPackage.CreateObject("Main", "询问是否看广告窗口").asCom;
            Tools.SetComponentFullScreen(adWindow);
            // A ready ad leads to Restart with IsFirst cleared; if none is ready, a message window
            // appears and its button opens the score window.
            Action<bool> ShowAdResult = (adIsReady) =>
            {
                if (adIsReady)
                {
                    //攒的广告准备好了，第一次弹窗询问，点击广告就看广告就行
                    adWindow.Dispose();
                    IsFirst = false;
                    Restart();
                }
                else
                {
                    var noAdWindow = UIPackage.CreateObject("Main", "无广告提示窗口").asCom;
                    Tools.SetComponentFullScreen(noAdWindow);
                    adWindow.Dispose();
                    GRoot.inst.AddChild(noAdWindow);
                    noAdWindow.GetChild("n4").onClick.Add(() =>
                    {
                        noAdWindow.Dispose();
                        ShowScoreWindow();
                    });
                }
            };

            adWindow.GetChild("btnClose").onClick.Add(() =>
            {
                //关闭弹窗
                ShowScoreWindow();
                adWindow.Dispose();
            });
            // IsOfficial decides whether a full-screen ad or a video ad is requested; both report
            // readiness to ShowAdResult.
            adWindow.GetChild("btnAd").onClick.Add(() =>
            {
                //看广告
                if (Admanager.Instance.IsOfficial())
                {
                    Admanager.Instance.ShowFullScreenAd((adIsReady) => { ShowAdResult(adIsReady); });
                }
                else
                {
                    Admanager.Instance.ShowVideoAd((adIsReady) => { ShowAdResult(adIsReady); });
                }
            });
            GRoot.inst.AddChild(adWindow);
        }
        else
        {
            ShowScoreWindow();
        }
    }

    private void ShowScoreWindow()
    {
        GameStart.Instance.PlayBackMusic(true);
        var scoreWindow = UIPackage.CreateObject("Main", "得分窗口").asCom;
        Tools.SetComponentFullScreen(scoreWindow);
        Controller c1 = scoreWindow.GetController("c1");
        // A score equal to the record does not count as a new record; page 0 just shows the stored
        // record.
        if (Score <= ScoreRecord)
        {
            c1.SetSelectedIndex(0);
            scoreWindow.GetChild("title3").text = Score.ToString();
            var record = GameStart.Instance.RankOfPlayers[GameStart.RecordPrefix + GameType];
            scoreWindow.GetChild("n19").asCom.GetChild("name").text = record.Name;
            scoreWindow.GetChild("n19").asCom.GetChild("score").text = record.Score.ToString();
            scoreWindow.GetChild("n3").onClick.Add(() =>
            {
                GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
                GameStart.Instance.ShowHome(true);
            });
        }
        else
        {
            GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/hightscore"));
            c1.SetSelectedIndex(1);
            scoreWindow.GetChild("title3").text = Score.ToString();
            Player record = GameStart.Instance.RankOfPlayers[GameStart.RecordPrefix + GameType];
            // The name box is prefilled with the stored name if there is one.
            if (!string.IsNullOrEmpty(record.Name))
            {
                scoreWindow.GetChild("title1").text = record.Name;
            }

            scoreWindow.GetChild("n26").onClick.Add(() =>
            {
                string input = scoreWindow.GetChild("title1").text;
                if (string.IsNullOrEmpty(input))
                {
                    input = string.Empty;
                }

                record.Name = input;
                record.Score = Score;
                // Saved as "name:score" under the mode's record key.
                PlayerPrefs.SetString(GameStart.RecordPrefix + GameType, record.Name + ":" + record.Score);
                //保存到苹果排行榜
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // On iPhone the score also goes to the platform leaderboard under the same
                    // key, after authenticating if needed; the return home happens either way.
                    if (Social.localUser.authenticated)
                    {
                        Social.ReportScore(Score, GameStart.RecordPrefix + GameType, null);
                        GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
                        GameStart.Instance.ShowHome(true);
                    }
                    else
                    {
                        Social.localUser.Authenticate((bool success) =>
                        {
                            if (success)
                            {
                                Social.ReportScore(Score, GameStart.RecordPrefix + GameType, null);
                            }
                            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
                            GameStart.Instance.ShowHome(true);
                        });
                    }
                }
                else
                {
                    GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
                    GameStart.Instance.ShowHome(true);
                }
            });
        }

        GRoot.inst.AddChild(scoreWindow);
    }

    public void Restart()
    {
        // Score and grade are not reset here, so play continues with the score already reached.
        _dropCount = 0;

        HideShadows();
        var children = BrickContainer.GetChildren();
        for (int i = 0; i < children.Length; i++)
        {
            children[i].RemoveFromParent();
            Pool.ReturnObject(children[i]);
        }

        for (int y = 0; y < FieldHeight; y++)
        {
            for (int x = 0; x < FieldWidth; x++)
            {
                _fields[x, y] = 0;
            }
        }

        // From here on it repeats the start sequence: new preview, banner, then the first piece
        // after the "go" transition.
        _nextBlockIndex = UnityEngine.Random.Range(0, _blocks.Length);
        _nextBlockRotationCount = UnityEngine.Random.Range(0, 4);
        Transition tran = UI.GetTransition("go");
        ShowNext();
        Admanager.Instance.ShowBannerAd((int) AdType.TopGame);
        tran.Play(() =>
        {
            CreateBlock();
            _gameStart = true;
        });
    }
}
