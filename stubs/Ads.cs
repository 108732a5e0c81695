// Stand-in for the ads plug-in's two scripts: there is no ad service here, so each prints what it would do.
using System;
using UnityEngine;

public class AdsDemo : MonoBehaviour
{
    public void hide() => Console.WriteLine("[ads] banner hidden");
}

public class InterstitialAdDemo : MonoBehaviour
{
    public void showAdClicked() => Console.WriteLine("[ads] interstitial shown");
}
