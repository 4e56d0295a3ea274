/// <summary>
/// Shader identifiers; EShader_Count is seven, and EShader_Invalid sits just past it.
/// </summary>
public enum EShader
{	
	EShader_Default = 0,
	EShader_DefaultNoVertCols,
	EShader_Untextured,
	EShader_Lit,
	EShader_Projected,
	EShader_Masked,
	EShader_Blur,
	
	EShader_Count,
	EShader_Invalid
}
