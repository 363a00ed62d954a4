/*
 * Names integer values such as SELECTED and HOVER as assignable static fields.
 */
using UnityEngine;

public static class Layers
{
    public static int DEFAULT = 0;
    public static int COUPEVIEW = 9;
    public static int SELECTED = 10;
    public static int OUTSIDE = 11;
    public static int OUTSIDE_SELECTED = 14;
    public static int HOVER = 12;
}
