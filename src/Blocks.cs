using FairyGUI;

/// <summary>
/// A piece drawn from its shape rows, top to bottom, where '#' is a cell and '.' is empty. Its
/// UI is the package item "ui://wajmlelf" + item id, a Size x Size square of bricks.
/// </summary>
public abstract class ShapeBlock : Block
{
    private string[] _rows;

    protected ShapeBlock(int blockType, string itemId, params string[] rows)
    {
        _rows = rows;
        Size = rows.Length;
        BlockType = blockType;
        ResourceURL = "ui://wajmlelf" + itemId;
        BlockUI = UIPackage.CreateObjectFromURL(ResourceURL).asCom;
        // Turns about its middle, as the matrix does.
        BlockUI.SetPivot(0.5f, 0.5f);
        // Hidden until StartWork places and shows it.
        BlockUI.visible = false;
    }

    public override void Reset()
    {
        BlockMatrix = new bool[Size, Size];
        for (int row = 0; row < Size; row++)
        {
            for (int column = 0; column < Size; column++)
            {
                BlockMatrix[row, column] = _rows[row][column] == '#';
            }
        }
        Rotation = 0;
    }
}

public class BlockT : ShapeBlock
{
    public BlockT() : base(1, "pct01", ".#.", "###", "...")
    {
    }
}

public class BlockO : ShapeBlock
{
    public BlockO() : base(2, "pco01", "##", "##")
    {
    }
}

public class BlockZ : ShapeBlock
{
    public BlockZ() : base(3, "pcz01", "##.", ".##", "...")
    {
    }
}

public class BlockL : ShapeBlock
{
    public BlockL() : base(4, "pcl01", "..#", "###", "...")
    {
    }
}

public class BlockJ : ShapeBlock
{
    public BlockJ() : base(5, "pcj01", "#..", "###", "...")
    {
    }
}

public class BlockS : ShapeBlock
{
    public BlockS() : base(6, "pcs01", ".##", "##.", "...")
    {
    }
}

public class BlockI : ShapeBlock
{
    public BlockI() : base(7, "pci01", "....", "####", "....", "....")
    {
    }
}

// The seven pieces below join the pool in FourteenBlock mode.
public class Block2I : ShapeBlock
{
    public Block2I() : base(9, "pc2i1", ".....", ".....", "#####", ".....", ".....")
    {
    }
}

public class Block2J : ShapeBlock
{
    public Block2J() : base(10, "pc2j1", "#...", "####", "....", "....")
    {
    }
}

public class Block2L : ShapeBlock
{
    public Block2L() : base(11, "pc2l1", "...#", "####", "....", "....")
    {
    }
}

public class Block2N : ShapeBlock
{
    public Block2N() : base(12, "pc2n1", "....", "##..", ".###", "....")
    {
    }
}

public class Block2O : ShapeBlock
{
    public Block2O() : base(13, "pc2o1", "##.", "##.", "#..")
    {
    }
}

public class Block2T : ShapeBlock
{
    public Block2T() : base(14, "pc2t1", "###", ".#.", ".#.")
    {
    }
}

public class Block2W : ShapeBlock
{
    public Block2W() : base(15, "pc2w1", "#..", "##.", ".##")
    {
    }
}
