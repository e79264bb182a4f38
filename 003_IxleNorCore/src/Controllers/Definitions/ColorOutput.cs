namespace IxleNor.Core.Controllers.Definitions;
