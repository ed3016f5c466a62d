/*
 * Serializable pair of integer width and height values, with no behaviour.
 */
using System;

[Serializable]
public class MHResolution
{
    public int width;
    public int height;
}
