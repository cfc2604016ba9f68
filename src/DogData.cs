/*
 * Serializable record holding a dog's color.
 */
using System;
using DG.Tweening;
using Lean.Pool;
using UnityEngine;

[Serializable] public class DogData {
  public SerializableColor color;
}
