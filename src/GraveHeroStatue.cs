// A hero's statue in the graveyard: shown once its constellation is unlocked, with an effect while it is new; lit by its trigger.
using UnityEngine;

public class GraveHeroStatue : MonoBehaviour
{
	public GameObject newStatueFX;
	public Animator anim;

	public Constellation constellation;

	public void SetConstellation(Constellation c)
	{
		constellation = c;
		bool unlocked = EventFlagManager.GetMetaFlag(c.metaFlag.ToString()) > 0;
		gameObject.SetActive(unlocked);
		if (!unlocked)
			return;
		// As for placed statues, the first sight of an unlocked statue records it as new.
		MetaSaveData.ConstellationData data;
		if (!SaveManager.Instance.msd.constellationData.TryGetValue(c.metaFlag, out data))
		{
			data = new MetaSaveData.ConstellationData();
			data.isNew = true;
			SaveManager.Instance.msd.constellationData[c.metaFlag] = data;
		}
		if (newStatueFX)
			newStatueFX.SetActive(data.isNew);
	}
}
