CREATE PROCEDURE WorkflowSurveillant AS
IF EXISTS (SELECT * FROM tempdb.dbo.sysobjects where id = object_id('tempdb.dbo.WorkflowSurveillance')) drop table tempdb..WorkflowSurveillance;
select cCategoryName, cBizobjectName, VoucherCode, VoucherType, WorkflowName, SubmitName, SubmitTime, TaskName, UserID, CreateTime, LastTaskName, OperatorName, [action], Opinion,
    ProcessElapseTime, ProcessStandardTime, ProcessElapseTime - ProcessStandardTime TimeOverStandard,
    ProcessStatus, case when ProcessElapseTime > ProcessStandardTime then 1 else 0 end IfOverStandardTime, doingaction
into tempdb..WorkflowSurveillance
from (select f.*, a.taskName TaskName, l.taskName LastTaskName, DATEDIFF(hour, f.CreateTime, GETDATE()) ProcessElapseTime, t.standardHours ProcessStandardTime
    from wf_activeflow f join tempdb..Activity a on a.activityId = f.activityId and a.accountId = f.cAcc_Id
    left join tempdb..Activity l on l.activityId = f.lastActivityId and l.accountId = f.cAcc_Id
    left join wf_manualtask t on t.pdid = f.pdid and t.version = f.version and t.activityId = f.activityId) s;
RETURN 0
