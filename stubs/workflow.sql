-- Stand-in for the host's workflow tables.
create table wf_activeflow (piid nvarchar(100), pdid nvarchar(100), version nvarchar(20), cAcc_Id nvarchar(3), activityId nvarchar(100), lastActivityId nvarchar(100),
    cCategoryName nvarchar(100), cBizobjectName nvarchar(100), VoucherCode nvarchar(100), VoucherType nvarchar(100), WorkflowName nvarchar(100), SubmitName nvarchar(100), SubmitTime datetime,
    UserID nvarchar(100), CreateTime datetime, OperatorName nvarchar(100), [action] nvarchar(100), Opinion nvarchar(1000), ProcessStatus nvarchar(100), doingaction nvarchar(100));
create table wf_manualtask (pdid nvarchar(100), version nvarchar(20), activityId nvarchar(100), taskName nvarchar(1000), isStart bit, standardHours int)
