/*
 * Carries the index that S20TRLite uses to pick a mixer group and volume parameter.
 */
using UnityEngine;

public class InstVolumeFader : MonoBehaviour
{
    public int num;
}
