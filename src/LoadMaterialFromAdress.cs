/*
 * On Awake, loads materials by Addressables address and assigns them to whichever of a trail
 * renderer, character model and renderer are set. Then it invokes the configured event.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Spikestrip2_0.Core;

public class LoadMaterialFromAdress : MonoBehaviour
{
    private void Awake()
    {
        if (targetTrail)
        {
            // The trail takes only the first address, so matAddresses needs at least one entry
            // when targetTrail is set.
            targetTrail.trailMaterial = SpikestripUtil.AddressablesLoad<Material>(matAddresses[0]);
        }
        if (targetCharacterModel)
        {
            // Address i goes to renderer info i, and the loop stops at the shorter array. With 3
            // addresses and 2 renderer infos, the third address is not loaded here.
            for (int i = 0; i < matAddresses.Length && i < targetCharacterModel.baseRendererInfos.Length; i++)
            {
                targetCharacterModel.baseRendererInfos[i].defaultMaterial = SpikestripUtil.AddressablesLoad<Material>(matAddresses[i]);
            }
        }
        if (targetRenderer)
        {
            List<Material> materials = new List<Material>();
            for (int i = 0; i < matAddresses.Length; i++)
            {
                materials.Add(SpikestripUtil.AddressablesLoad<Material>(matAddresses[i]));
            }
            // Replaces the renderer's whole material list with every loaded material, kept in
            // address order.
            targetRenderer.SetMaterials(materials);
        }
        action.Invoke();
    }
    public CharacterModel targetCharacterModel;
    public Renderer targetRenderer;

    public string[] matAddresses;

    public UnityEvent action;

    public ParticleSystemRenderer targetTrail;
}
