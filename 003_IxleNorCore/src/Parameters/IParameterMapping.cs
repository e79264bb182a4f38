/*
 * Contract for a mapping that links one Parameter to a ProfilePage slot at DeviceIndex. It carries
 * the control type and behaviour, the step counts and a MinValue–MaxValue range. It also holds a
 * DeviceValue with a DeviceValueDirty flag, plus methods that update, configure from and infer
 * values.
 */
using IxleNor.Core.Controls;
using IxleNor.Core.Profiles;

namespace IxleNor.Core.Parameters;

public interface IParameterMapping
{
	int Id { get; set; }

	int ParameterId { get; set; }

	Parameter Parameter { get; set; }

	int ProfilePageId { get; set; }

	ProfilePage ProfilePage { get; set; }

	int DeviceIndex { get; set; }

	ControlType ControlType { get; set; }
	
	ControlBehaviorType ControlBehaviorType { get; set; }

	ushort Steps { get; set; }
			
	float MinValue { get; set; }

	float MaxValue { get; set; }

	DeviceValue DeviceValue { get; set; }

	bool DeviceValueDirty { get; set; }

	ushort CurrentSteps { get; set; }

	void UpdateDeviceValue();

	void ConfigureFromDeviceValue();

	void InferControlBehaviorType();
	
	void InferTypesFromAbletonNativeParameter();

	bool UpdateSteppedValue(ushort value);

	void CopyFrom(IParameterMapping parameterMapping);
}
