/*
 * Whether a dialogue link stays inside the tree or exits it.
 */
using UnityEngine;

public enum NodeLinkType { Internal, ExitDialogue}
