/*
 * Fills a caller-owned list with sprites for the given side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOAP
{
    public interface IUnitOfficerDataProvider
    {
        void FillSprites(List<Sprite> sprites, ESide side);
    }
}
