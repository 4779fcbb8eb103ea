/*
 * Builds one quad mesh for a sprite-sheet character and chooses which cell of the current sheet it
 * shows. Start takes the first entry of Animations and copies its sheet onto the Target renderer's
 * material. It then creates the quad and gives it to the Target's MeshFilter. SetState, SetDir and
 * SetFrame change the animation, the column (Dir) or the row (Frame), and rebuild vertices and UVs
 * only when a value actually differs. A sheet is read as four direction columns by Frames rows,
 * with frame 0 as the top row.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[SelectionBase]
public class AnimationHandler : MonoBehaviour
{
   /// <summary>
   /// World units per sheet pixel; every vertex position is a pixel measurement multiplied by this.
   /// </summary>
   public float PixelScale = 0.1f;

   public enum Direction
   {
      DownRight,
      UpRight,
      UpLeft,
      DownLeft
   }

   public AnimationInfo[] Animations;
   public GameObject Target;

   Material mat;
   Mesh mesh;

   AnimationInfo animationInfo;

   Vector3 spriteSize = new Vector3();
   /// <summary>
   /// Placeholder corners that UpdateMesh overwrites; the order must match the triangles 0-1-2 and
   /// 0-2-3 set in Start.
   /// </summary>
   List<Vector3> verts = new List<Vector3> {
      new Vector3(1, 1, 0),
      new Vector3(1, -1, 0),
      new Vector3(-1, -1, 0),
      new Vector3(-1, 1, 0),
   };
   List<Vector2> uvs = new List<Vector2> {
      new Vector2(1, 1),
      new Vector2(1, 0),
      new Vector2(0, 0),
      new Vector2(0, 1),
   };

   // Start is called before the first frame update
   void Start()
   {
      MeshFilter mf = Target.GetComponentInChildren<MeshFilter>();
      MeshRenderer mr = Target.GetComponentInChildren<MeshRenderer>();
      // Reading .material gives this renderer its own material instance, so setting the texture
      // later does not change other renderers that share the asset.
      mat = mr.material;

      animationInfo = Animations[0];
      UpdateMat();


      mesh = new Mesh();
      mesh.SetVertices(verts);
      mesh.SetUVs(0, uvs);
      mesh.SetTriangles(new[] { 0, 1, 2, 0, 2, 3 }, 0);

      UpdateMesh();

      mf.sharedMesh = mesh;
   }

   void UpdateMat()
   {
      // Each column is a quarter of the sheet width, one per Direction value, and each row is
      // height / Frames. A 256x192 sheet with 3 frames gives 64x64 cells.
      spriteSize = new Vector3(animationInfo.Sheet.width * 0.25f, (float)animationInfo.Sheet.height / animationInfo.Frames, 1);

      mat.SetTexture("_MainTex", animationInfo.Sheet);
   }

   void UpdateMesh()
   {
      // Offset's y is measured down from the cell's top edge, so it is flipped to bottom-origin;
      // subtracting it puts that pixel of the cell at the object's origin.
      var flippedOffset = new Vector3(animationInfo.Offset.x, spriteSize.y - animationInfo.Offset.y, 0);
      verts[0] = (Vector3.Scale(new Vector3(1, 1, 0), spriteSize) - flippedOffset) * PixelScale;
      verts[1] = (Vector3.Scale(new Vector3(1, 0, 0), spriteSize) - flippedOffset) * PixelScale;
      verts[2] = (Vector3.Scale(new Vector3(0, 0, 0), spriteSize) - flippedOffset) * PixelScale;
      verts[3] = (Vector3.Scale(new Vector3(0, 1, 0), spriteSize) - flippedOffset) * PixelScale;

      mesh.SetVertices(verts);

      // The Direction value is the column index, DownRight 0 to DownLeft 3; with 64-pixel cells on
      // a 256-wide sheet, UpLeft (2) spans u 0.5 to 0.75.
      float minU = (int)Dir * spriteSize.x / animationInfo.Sheet.width;
      float maxU = minU + spriteSize.x / animationInfo.Sheet.width;
      // V runs upward from the bottom of the texture, so frame 0 maps to the top row: with 3
      // frames, frame 0 uses v from 2/3 to 1.
      float minV = (animationInfo.Frames - Frame - 1) * spriteSize.y / animationInfo.Sheet.height;
      float maxV = minV + spriteSize.y / animationInfo.Sheet.height;

      uvs[0] = new Vector2(maxU, maxV);
      uvs[1] = new Vector2(maxU, minV);
      uvs[2] = new Vector2(minU, minV);
      uvs[3] = new Vector2(minU, maxV);

      mesh.SetUVs(0, uvs);

      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
   }

   public void SetState(string animationName, Direction dir, int frame)
   {
      bool updated = false;

      if (animationName != animationInfo.Name)
      {
         updated = true;
         // First throws InvalidOperationException when no entry has this name.
         animationInfo = Animations.First(a => a.Name == animationName);
         UpdateMat();
      }

      if (Dir != dir)
      {
         updated = true;
         Dir = dir;
      }

      if (Frame != frame)
      {
         updated = true;
         Frame = frame;
      }

      if (updated)
      {
         UpdateMesh();
      }
   }

   public void SetDir(Direction dir)
   {
      if (Dir != dir)
      {
         Dir = dir;
         UpdateMesh();
      }
   }

   public void SetFrame(int frame)
   {
      if (Frame != frame)
      {
         Frame = frame;
         UpdateMesh();
      }
   }

   // Update is called once per frame
   void Update()
   {
   }

   public Direction Dir;
   public int Frame;
}
