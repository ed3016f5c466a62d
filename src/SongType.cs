// Which music channel a dialogue's PlayMusic action starts its song on (see NewDialogueManager).
public enum SongType { BGSound, Exploration, Combat }
