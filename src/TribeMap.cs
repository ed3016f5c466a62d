using UnityEngine;
using System.Collections.Generic;

public class TribeMap : MonoBehaviour
{
	public TribeUIPlot defaultPlot;
	/// <summary>
	/// All plots including the resource plot and the current resource plots. Basically everything that is seen on the screen plus the resource plot.
	/// </summary>
	public List<TribeUIPlot> uiPlots;
	/// <summary>
	/// Only the available plots that have an overlay and are accessable for players to move to.
	/// </summary>
	public List<TribeUIPlot> enabledUIPlots;

    private void OnEnable()
    {
        enabledUIPlots = uiPlots.FindAll(delegate (TribeUIPlot inner){ return inner.Enabled; }); // gets all available plots
    }
}
