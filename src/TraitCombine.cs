/*
 * Serializable rule naming a trait to combine, the resulting trait and a message. Validate checks
 * the fields in that order and returns false at the first null or empty one, logging it under the
 * given name when Util.Debug is set; otherwise it returns true.
 */
using UnityEngine;

[System.Serializable]
public class TraitCombine : IValidator {

	// Data
	public string combineTrait;
	public string resultTrait;
	public string combineMessage;

    public bool Validate( string name="" ) {
        if(string.IsNullOrEmpty( combineTrait ) ) {
            if( Util.Debug )
                Debug.LogError(name + ": combine trait is null");
            return false;
        }

        if(string.IsNullOrEmpty( resultTrait ) ) {
            if( Util.Debug )
                Debug.LogError(name + ": result trait is null");
            return false;
        }

        if(string.IsNullOrEmpty( combineMessage ) ) {
            if( Util.Debug )
                Debug.LogError(name + ": combine message is null");
            return false;
        }

        return true;
    }
}
