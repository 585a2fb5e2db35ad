/*
 * Runs one falling piece of a grid block game: a square bool shape matrix, a grid position and a
 * UI component, all driven through the shared Manager singleton. StartWork centres the piece above
 * the field, calls GameOver if the spawn spot collides, and otherwise starts the input and Fall
 * coroutines. Fall advances one row at a time, animating the UI between rows, and on collision
 * writes the shape one row higher and hides the UI. Horizontal moves and rotations apply only
 * after a Manager collision check, then refresh the shadows.
 */
using UnityEngine;
using System.Collections;
using FairyGUI;
using DG.Tweening;

public class Block
{
    public bool[,] BlockMatrix { get ; set; }
    public GComponent BlockUI { get ; set ; }
    public string ResourceURL { get; set; }
    public int Size { get; set; }
    public int FieldPosX { get; set; }
    public int FieldPosY { get; set; }
    public float FallSpeed { get; set; }
    public int BlockType{ get; set; }

    private bool drop;

    private Coroutine checkInput;

    public Block ()
    {

    }

    //重新开始 复用处理
    public virtual void Reset ()
    {

    }

    public void StartWork ()
    {
        //方块位置，初始方块msize*msize的矩阵
        FieldPosX = (Manager.manager.FieldWidth - Size) / 2;
        // Start with only the bottom matrix row at field row 0, then shift down once per empty
        // bottom row; e.g. Size 4 with an empty last row goes from -3 to -2.
        FieldPosY = -Size + 1;
        //出生一半在屏幕以上，一半在屏幕以下
        for (int i = Size - 1; i >= 0; i--) {//遍历矩阵第[i]行，整行都没有方块时向下移一行
            bool isEmpty = true;
            for (int j = 0; j < Size; j++)
            {
                if (BlockMatrix [i, j])
                {
                    isEmpty = false;
                    break;
                }
            }
            if (!isEmpty)
                break;
            FieldPosY++;
        }
        //检测出生是否碰撞已经存在的块，碰撞的话就代表游戏结束
        if (Manager.manager.CheckBlock (this, FieldPosX, FieldPosY))
        {
            //游戏结束
            Manager.manager.GameOver ();
            return;
        }
        //移动到起点进入，开始随机出现方块时出现在屏幕外，随便Y方向的运动
        BlockUI.xy = new Vector2 (Manager.manager.BrickSize * FieldPosX, Manager.manager.BrickSize * FieldPosY);
        BlockUI.visible = true;

        //每一次下降都有一个自由落体，拿到这个block的自由落体初始速度
        FallSpeed = Manager.manager.GetNormalFallSpeed ();

        //试降到底部位置所有色块影子显示
        Manager.manager.MoveShadows (this);
        //协程检测输入
        if (checkInput != null)
            Manager.manager.StopCoroutine (checkInput);
        // The earlier input coroutine is stopped first so a reused block never runs two loops; the
        // Fall coroutine is not tracked this way.
        checkInput = Manager.manager.StartCoroutine (CheckInput ());
        //协程使色块下降，！！！一定要开启协程
        Manager.manager.StartCoroutine (Fall ());
    }

    //控制速度下降
    IEnumerator Fall ()
    {
        while (true)
        {
            // The flag is cleared before DirectDown so the drop fires once, and this coroutine
            // then ends.
            if (Manager.manager.IsDirectDown)
            {
                Manager.manager.IsDirectDown = false;
                Manager.manager.DirectDown ();
                yield break;
            }
            //暂停
            while (Manager.manager.Pause) {
                yield return 1;
            }
            //让方块自由落体
            FieldPosY++;
            // The row is advanced before the check, so a collision means FieldPosY - 1 is the
            // resting row.
            if (Manager.manager.CheckBlock (this, FieldPosX, FieldPosY))
            {
                if (BlockUI.visible)
                {
                    //如果不能向下移动，就表示触底了，会在Y-1的矩阵位置画上图片
                    Manager.manager.SetBlock (this, FieldPosX, FieldPosY - 1);
                    //隐藏方块
                    BlockUI.visible = false;
                    break;
                }
                break;
            }
            // The logical row has already advanced; this moves the UI in pixels from the previous
            // row to the new one, e.g. BrickSize 30 and FieldPosY 2 run y from 30 to 60 at
            // FallSpeed pixels per second.
            for (float i = (FieldPosY - 1) * Manager.manager.BrickSize; i <= FieldPosY *Manager.manager.BrickSize; )
            {
                BlockUI.xy = new Vector2 (BlockUI.x, i);
                //正好完全落地之前检测输入
                if (Manager.manager.IsDirectDown)
                {
                    Manager.manager.IsDirectDown = false;
                    Manager.manager.DirectDown ();
                    yield break;
                }
                yield return null;
                i += Time.deltaTime * FallSpeed;//(一个Manager.maanger.Brick的位移)
            }
        }
    }

    public void MoveHorizontal (int distance)
    {
        // Only the target column is checked, and y is left as is so the fall animation carries on.
        if (!Manager.manager.CheckBlock(this, FieldPosX + distance, FieldPosY))
        {
            FieldPosX += distance;
            BlockUI.xy = new Vector2(FieldPosX * Manager.manager.BrickSize, BlockUI.y);
            Manager.manager.MoveShadows(this);
        }
    }

    public bool[,] GetBoolMatrixForRotate()
    {
        bool[,] rotateBlock = new bool[Size, Size];
        for (int i = 0; i < Size; i ++)
        {
            for (int j = 0; j < Size; j ++)
            {
                // Clockwise turn: new row i is old column i read bottom-up, e.g. Size 3 gives
                // rotated[0,0] = old[2,0].
                rotateBlock[i,j] = BlockMatrix[Size-1 - j, i];
            }
        }
        return rotateBlock;
    }

    public void RotateBlock ()
    {
        bool[,] rotateBlock = GetBoolMatrixForRotate ();
        //矩阵碰撞检测
        if (!Manager.manager.CheckBlock(rotateBlock, Size, FieldPosX, FieldPosY))
        {
            GRoot.inst.PlayOneShotSound (Resources.Load<AudioClip> ("Sound/round"));
            // Array.Copy treats both 2D arrays in row-major order, so Size*Size overwrites the
            // whole matrix in place.
            System.Array.Copy(rotateBlock,BlockMatrix,Size*Size);
            Rotation = BlockUI.rotation +90;
            Manager.manager.MoveShadows (this);
        }
    }

    /// <summary>
    /// Turns the container and counter-turns each child, so the bricks move with the shape while
    /// their own images stay upright.
    /// </summary>
    public float Rotation{
        set{
            BlockUI.rotation = value;
            for (int i = 0; i < BlockUI.numChildren; i ++) {
                BlockUI.GetChildAt (i).rotation = -value;
            }
        }
    }
    IEnumerator CheckInput()
    {
        while (true) {
            yield return new WaitForSeconds (0.2f);
        }
         
    }
}
