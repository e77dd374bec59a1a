/*
 * Loads a Unity object of type T from a bundle by path.
 */
using System;
using UnityEngine;

namespace I2.Loc
{
  public interface IResourceManager_Bundles
  {
    T LoadFromBundle<T>(string path) where T : UnityEngine.Object;
  }
}
