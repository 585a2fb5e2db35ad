/// <summary>
/// A mode's best score and the name it was saved under. A mode with no record has an empty name
/// and score 0.
/// </summary>
public class Player
{
    public string Name { get; set; }
    public int Score { get; set; }

    public Player()
    {
        Name = string.Empty;
    }
}
