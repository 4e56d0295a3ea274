using Sce.PlayStation.Core;

namespace TwoDeePSM
{
	/// <summary>
	/// Holds the current view and projection, and hands them out as PSM matrices for the shader.
	/// </summary>
	public class CCamera
	{
		private CMatrix m_mView = new CMatrix(true);
		private CMatrix m_mProj = new CMatrix(true);

		/// <summary>
		/// The matrices are copied, so the caller may reuse its own. FoV, aspect and the axes flag
		/// are not needed yet.
		/// </summary>
		public void SetMatrices(ref CMatrix mView, ref CMatrix mProj, float fFoV, float fAspect, bool bAxesSwapped)
		{
			m_mView.CopyFrom(ref mView);
			m_mProj.CopyFrom(ref mProj);
		}

		public Matrix4 GetViewMatrixPSM()
		{
			Matrix4 m = Matrix4.Identity;
			m_mView.ToPSMMatrix(ref m);
			return m;
		}

		public Matrix4 GetProjMatrixPSM()
		{
			Matrix4 m = Matrix4.Identity;
			m_mProj.ToPSMMatrix(ref m);
			return m;
		}
	}
}
