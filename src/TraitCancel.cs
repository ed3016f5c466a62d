/*
 * Serializable pair of a trait name and a message. Validate returns false when either is null or
 * empty, logging this when Util.Debug is set, and true otherwise.
 */
using UnityEngine;

[System.Serializable]
public class TraitCancel : IValidator {

	// Data 
	public string cancelTrait;
	public string cancelMessage;

    public bool Validate( string name="" ) {
        if(string.IsNullOrEmpty( cancelTrait ) ) {
            if( Util.Debug )
                Debug.LogError(name + ": cancel trait is null");
            return false;
        }

        if(string.IsNullOrEmpty( cancelMessage ) ) {
            if( Util.Debug )
                Debug.LogError(name + ": cancel message is null");
            return false;
        }

        return true;
    }
}
