using System.Collections.Generic;

// A character's skills: the assets it has and the equipped skills with their upgrades.
public class SkillManager
{
	public List<BasicSkillInfo> activeCharacterSkills = new List<BasicSkillInfo>();
	public List<BasicSkillInfo> cachedCharacterSkills = new List<BasicSkillInfo>();
	public List<BasicSkillInfo> allCharacterSkills = new List<BasicSkillInfo>();

	public List<SkillData> activeSkills = new List<SkillData>();
	public List<SkillData> cachedSkills = new List<SkillData>();
	public List<SkillData> altSkills = new List<SkillData>();
	public List<SkillData> comboSkills = new List<SkillData>();
}
