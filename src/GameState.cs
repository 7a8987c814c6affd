/// <summary>
/// Play and Running are aliases that equal Game; they are not separate states.
/// </summary>
public enum GameState
{
    None,
    Editor,
    Game,
    Play = Game,
    Running = Game,
    Replay
}
