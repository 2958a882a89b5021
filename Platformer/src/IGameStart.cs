/// <summary>
/// Contract for starting a game: two begin calls, plus the starting character and the unlocked
/// characters.
/// </summary>
public interface IGameStart {
    void BeginAwake();
    void BeginGame();

    CharacterName StartingCharacter { get; set; }
    CharacterName[] UnlockedCharacters { get; set; }
}
