/*
 * Inspector data: a localized header, a slot count and a list of corps indices from 0 to 10, each
 * marked required or not.
 */
using GOAP;
using I2.Loc;
using UnityEngine;

public class PlayerSpawnVisualization : MonoBehaviour
{
    [SerializeField]
    private LocalizedString header;
        
    public CorpsIndex[] corps;
    
    public int slotsCount;

    public string Header
    {
        get
        {
            return header;
        }
    }

    [System.Serializable]
    public struct CorpsIndex
    {
        [Range(0, 10)]
        public int index;

        public bool required;
    }
}
