/*
 * Base for the deployment line visuals. Initialize copies the given line and arrow materials and
 * tints each copy with the given color, keeping the material's own alpha. It puts the copies on
 * the Line and Arrow renderers and stores the target information. Subclasses read that information
 * in Start to build their meshes, so Initialize is expected to run before Start.
 */
using UnityEngine;

public class DeploymentLineBuilder : MonoBehaviour
{
    public MeshFilter Line;
    public MeshFilter Arrow;
    public float LineWidth = 0.2f;
    public Vector2 ArrowSize = new Vector2(0.4f, 0.4f);

    protected Material _lineMaterial;
    protected Material _arrowMaterial;
    protected DeploymentVisualization.TargetInformation _targetInformation;

    public void Initialize(DeploymentVisualization.TargetInformation targetInformation, Material line, Material arrow,
        Color color)
    {
        // Instantiating gives this object its own material, so tinting it leaves the shared source
        // material unchanged.
        _lineMaterial = Material.Instantiate(line);
        _lineMaterial.color = new Color(color.r, color.g, color.b, _lineMaterial.color.a);
        if (Line != null)
        {
            MeshRenderer mesh = Line.gameObject.GetComponent<MeshRenderer>();
            if (mesh != null)
                mesh.material = _lineMaterial;
        }

        _arrowMaterial = Material.Instantiate(arrow);
        _arrowMaterial.color = new Color(color.r, color.g, color.b, _arrowMaterial.color.a);
        if (Arrow != null)
        {
            MeshRenderer mesh = Arrow.gameObject.GetComponent<MeshRenderer>();
            if (mesh != null)
                mesh.material = _arrowMaterial;
        }

        _targetInformation = targetInformation;
    }
}
