using UnityEngine;

public class NewMythGenTest : MonoBehaviour {

	public NewMythGenRuleset rule;

	// Use this for initialization
	void Start () {
		NewMythGenRule weeklyResult = rule.rules[0];
		weeklyResult.GetCondition();
	}
	
	// Update is called once per frame
	void Update () {
	}
}
