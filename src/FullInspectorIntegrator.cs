/*
 * On start, writes each AOT converter source that FullSerializer offers into its own .cs file
 * under Assets, named after the converted type. It logs the count and each source as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FullSerializer;
using FullSerializer.Internal;
using UnityEngine;

public class FullInspectorIntegrator : MonoBehaviour {
	// Use this for initialization
	void Start() {
		AddAotCompilations();
	}

	// Update is called once per frame
	void Update() {
		
	}

	public void AddAotCompilations() {
		Debug.Log("Available aot comp count: " + fsAotCompilationManager.AvailableAotCompilations.Count);
		foreach (KeyValuePair<Type, string> aotComp in fsAotCompilationManager.AvailableAotCompilations) {
			Debug.Log(aotComp.Value);
			// A file with the same name is overwritten on every run.
			string fileName = "Assets/AotConverter_" + aotComp.Key.CSharpName(true, true) + ".cs";
			System.IO.File.WriteAllText(fileName, aotComp.Value);
		}
	}
}
