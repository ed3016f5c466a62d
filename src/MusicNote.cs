// One note of a song: a skill button that queues a note on the music bar.
public class MusicNote : BasicSkillInfo
{
	public int noteLimit = 3;	// most notes a song can hold
	public int noteIndex;		// which note (0..2)
}
